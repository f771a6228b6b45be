// Plays the host's part in the game's order, then prints DeputyBody's skins as the body catalog holds them.
using RoR2;
using System;
using UnityEngine;

// Sets up the content, starts the plugin before the language loads and the body catalog is made
// ready, then prints each DeputyBody skin with its renderer infos and mesh replacements.
GameObject deputyBody = Host.LoadContent();
Host.StartPlugin();
Language language = Host.LoadLanguage();
BodyCatalog.Init(deputyBody);

// A missing object tests as false through the implicit bool operator and prints as "none".
string Name(UnityEngine.Object obj) => obj ? obj.name : "none";

// FindBodyIndex is the prefab's position in the list given to Init, here 0.
foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(deputyBody)])
{
    Console.WriteLine($"{skin.name}: \"{language.GetString(skin.nameToken)}\", icon {Name(skin.icon)}, base skin {Name(skin.baseSkins?[0])}, unlockable {skin.unlockableDef?.cachedName ?? "none"}");
    foreach (CharacterModel.RendererInfo info in skin.rendererInfos ?? Array.Empty<CharacterModel.RendererInfo>())
    {
        Console.WriteLine($"  renderer info: {Name(info.renderer.gameObject)}, material {Name(info.defaultMaterial)}, shader {Name(info.defaultMaterial?.shader)}");
    }
    foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? Array.Empty<SkinDef.MeshReplacement>())
    {
        Console.WriteLine($"  mesh replacement: {Name(replacement.renderer.gameObject)}, mesh {Name(replacement.mesh)}");
    }
}

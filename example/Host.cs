// The host's part, which the example and the tests both play: the game's content, the loader
// starting the plugin, and the game's language, each set up fresh.
using Kurisu;
using RoR2;
using RoR2.ContentManagement;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class Host
{
    public const string DefaultSkinToken = "DEPUTY_SKIN_DEFAULT_NAME";

    // The game's content: the HGStandard shader, the unlockable Ocelot, and the DeputyBody prefab,
    // whose model has one default skin and nine child renderers. The body catalog is new and not ready.
    public static GameObject LoadContent()
    {
        Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"] = new Shader { name = "HGStandard" };
        UnlockableDef ocelot = ScriptableObject.CreateInstance<UnlockableDef>();
        ocelot.cachedName = "Ocelot";
        ContentManager.unlockableDefs = new[] { ocelot };
        BodyCatalog.availability = new ResourceAvailability();

        GameObject model = new GameObject("mdlDeputy");
        for (int i = 0; i < 9; i++)
        {
            GameObject child = new GameObject("Renderer" + i);
            child.AddComponent<Renderer>();
            child.transform.SetParent(model.transform);
        }
        SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "DeputyDefault";
        defaultSkin.nameToken = DefaultSkinToken;
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };

        GameObject body = new GameObject("DeputyBody");
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        return body;
    }

    // The loader: a new GameObject that gets the plugin as a component.
    public static void StartPlugin() => new GameObject("BepInEx").AddComponent<KurisuPlugin>();

    // A language with one string of the game's own, whose strings are then loaded.
    public static Language LoadLanguage()
    {
        Language language = new Language(new Dictionary<string, string> { { DefaultSkinToken, "Default" } });
        language.LoadStrings();
        return language;
    }
}

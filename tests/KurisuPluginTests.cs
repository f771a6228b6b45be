using RoR2;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-ins hold static state, so the tests run one at a time, each with the host set up fresh.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class KurisuPluginTests
{
    private static GameObject Model(GameObject body) => body.GetComponent<ModelLocator>().modelTransform.gameObject;

    private static SkinDef[] DeputySkins(GameObject body) => Model(body).GetComponent<ModelSkinController>().skins;

    // Starts the plugin with the host's content, makes the catalog ready with these bodies, and
    // returns what the plugin logged.
    private static string StartWithBodies(params GameObject[] bodies)
    {
        // ManualLogSource writes to standard output, so the log is caught by swapping Console.Out;
        // the finally restores the old writer even if Init throws.
        StringWriter log = new StringWriter();
        TextWriter output = Console.Out;
        Console.SetOut(log);
        try
        {
            Host.StartPlugin();
            BodyCatalog.Init(bodies);
        }
        finally
        {
            Console.SetOut(output);
        }
        return log.ToString();
    }

    [Fact]
    public void AddsKurisuSkinToDeputyBody()
    {
        GameObject body = Host.LoadContent();
        SkinDef defaultSkin = DeputySkins(body)[0];

        Assert.Equal("", StartWithBodies(body));

        SkinDef skin = DeputySkins(body).Last();
        // Same, not Equal: the catalog's entry for body index 0 must be the very array the skin
        // controller holds, with the new skin in it.
        Assert.Same(DeputySkins(body), BodyCatalog.skins[0]);
        Assert.Equal(new[] { "DeputyDefault", "KurisuSkin" }, DeputySkins(body).Select(s => s.name));
        Assert.Equal("QUABEZA_SKIN_KURISUSKIN_NAME", skin.nameToken);
        Assert.Equal("KurisuSkinIcon.png", skin.icon.name);
        Assert.Same(defaultSkin, Assert.Single(skin.baseSkins));
        Assert.Equal("Ocelot", skin.unlockableDef.cachedName);
        // The model has no Renderer of its own, so the nine come back in child order: renderers[i]
        // is child Renderer i.
        Renderer[] renderers = Model(body).GetComponentsInChildren<Renderer>(true);
        Assert.Equal(new[] { renderers[0], renderers[5] }, skin.rendererInfos.Select(info => info.renderer));
        Assert.Equal(new[] { "Kurisu.mat", "star.mat" }, skin.rendererInfos.Select(info => info.defaultMaterial.name));
        Assert.All(skin.rendererInfos, info => Assert.Same(UnityEngine.AddressableAssets.Addressables.assets["RoR2/Base/Shaders/HGStandard.shader"], info.defaultMaterial.shader));
        // Every renderer except number 4 gets a replacement, but only 0 and 5 get a mesh; the
        // other six have a null mesh.
        Assert.Equal(new[] { 0, 1, 2, 3, 5, 6, 7, 8 }, skin.meshReplacements.Select(replacement => Array.IndexOf(renderers, replacement.renderer)));
        Assert.Equal(new[] { "Kurisu-Casual_mesh.mesh", null, null, null, "Circle.mesh", null, null, null }, skin.meshReplacements.Select(replacement => replacement.mesh?.name));
    }

    [Fact]
    public void NamesSkinThroughLanguage()
    {
        Host.LoadContent();
        Host.StartPlugin();

        Language language = Host.LoadLanguage();

        Assert.Equal("Kurisu", language.GetString("QUABEZA_SKIN_KURISUSKIN_NAME"));
        Assert.Equal("Default", language.GetString(Host.DefaultSkinToken));
    }

    [Fact]
    public void KeepsSkinDefAwakeOffOnlyWhileBuildingSkin()
    {
        GameObject body = Host.LoadContent();

        StartWithBodies(body);

        // The plugin's skin was made with Awake kept off, while a SkinDef made afterwards runs
        // Awake again, so the suppression has ended.
        Assert.False(DeputySkins(body).Last().awakeRan);
        Assert.True(ScriptableObject.CreateInstance<SkinDef>().awakeRan);
    }

    [Fact]
    public void WarnsWhenSkinCannotBeAdded()
    {
        // Each case loads the content again, which gives the catalog a new, not-ready availability
        // whose callback list starts empty.
        Host.LoadContent();
        // With no bodies, the catalog finds no prefab named DeputyBody.
        Assert.Contains("[Warning: Kurisu] Failed to add \"KurisuSkin\" skin because \"DeputyBody\" doesn't exist", StartWithBodies());

        Host.LoadContent();
        Assert.Contains("because it doesn't have \"ModelLocator\" component", StartWithBodies(new GameObject("DeputyBody")));

        Host.LoadContent();
        GameObject bodyWithoutController = new GameObject("DeputyBody");
        bodyWithoutController.AddComponent<ModelLocator>().modelTransform = new GameObject("mdlDeputy").transform;
        Assert.Contains("because it doesn't have \"ModelSkinController\" component", StartWithBodies(bodyWithoutController));

        GameObject bodyWithoutSkins = Host.LoadContent();
        // With an empty skins array, filling Base Skins throws IndexOutOfRangeException; the log
        // names the field, and no skin is left in the array.
        Model(bodyWithoutSkins).GetComponent<ModelSkinController>().skins = new SkinDef[0];
        string log = StartWithBodies(bodyWithoutSkins);
        Assert.Contains("[Warning: Kurisu] Failed to add \"KurisuSkin\" skin to \"DeputyBody\"", log);
        Assert.Contains("[Warning: Kurisu] Field causing issue: Base Skins", log);
        Assert.Contains("[Error: Kurisu] System.IndexOutOfRangeException", log);
        Assert.Empty(DeputySkins(bodyWithoutSkins));

        Host.LoadContent();
        GameObject bodyWithoutModel = new GameObject("DeputyBody");
        // A ModelLocator with no modelTransform gives a null model, which is reported as a
        // NullReferenceException.
        bodyWithoutModel.AddComponent<ModelLocator>();
        log = StartWithBodies(bodyWithoutModel);
        Assert.Contains("[Warning: Kurisu] Failed to add \"KurisuSkin\" skin to \"DeputyBody\"", log);
        Assert.Contains("[Error: Kurisu] System.NullReferenceException", log);
    }
}

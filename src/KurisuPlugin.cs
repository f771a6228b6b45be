/*
 * Registers, as a game plugin, a "Kurisu" skin for the DeputyBody character, built from an asset
 * bundle embedded in the assembly. Start loads that bundle into a static field, and everything
 * else reads assets from it. Start then queues skin creation until the body catalog is available,
 * hooks Language.LoadStrings to supply the skin's display name, and gives two bundled materials
 * the game's HGStandard shader. The skin is built with SkinDef.Awake temporarily replaced by a
 * no-op hook. Each field is filled inside a wrapper that labels its failures, so the log names the
 * field that broke.
 */
using BepInEx;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;
using System.Linq;
using System;
using System.IO;
using RoR2.ContentManagement;
using UnityEngine.AddressableAssets;
using MonoMod.RuntimeDetour.HookGen;

namespace Kurisu
{
    /// <summary>
    /// Plugin entry point; Start stores the instance, loads the embedded bundle, installs hooks and
    /// patches shaders, in that order.
    /// </summary>
    [BepInPlugin("com.Quabeza.Kurisu", "Kurisu", "1.0.0")]
    public class KurisuPlugin : BaseUnityPlugin
    {
        internal static KurisuPlugin Instance { get; private set; }
        
        /// <summary>
        /// Null until Start assigns Instance, so logging through this before Start gives null.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;

        /// <summary>
        /// Set once in Start and read by every later LoadAsset call, including the deferred skin
        /// builder.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Collects each material whose shader was swapped in LoadMaterialsWithReplacedShader.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        void Start()
        {
            // Assigned first so InstanceLogger works in any callback that follows.
            Instance = this;

            // load asset bundle from embedded resource
            using (Stream assetBundleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Kurisu.quabezakurisu"))
            {
                assetBundle = AssetBundle.LoadFromStream(assetBundleStream);
            }

            // BodyCatalogInit needs BodyCatalog.FindBodyPrefab and BodyCatalog.skins, so it waits
            // until the catalog is available.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // Hooks the non-public-looking LoadStrings by reflection so the skin's name token
            // resolves after the game loads its own strings.
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

            ReplaceShaders();
        }

        private static void ReplaceShaders()
        {
            // give the bundled materials the game's HGStandard shader
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/Kurisu.mat", "Assets/Resources/star.mat");
        }

        /// <summary>
        /// Loads the game shader once, then assigns it to every named bundle material.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // Blocks until the Addressables load finishes, so the shader exists before any
            // material receives it.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            foreach (string materialPath in materialPaths)
            {
                Material material = assetBundle.LoadAsset<Material>(materialPath);

                material.shader = shader;

                materialsWithRoRShader.Add(material);
            }
        }

        #region Language

        /// <summary>
        /// Calls the original loader first; setting the token afterwards keeps it from being
        /// overwritten by the strings that loader fills in.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);

            // Must match skin.nameToken in AddDeputyBodyKurisuSkinSkin.
            self.SetStringByToken("QUABEZA_SKIN_KURISUSKIN_NAME", "Kurisu");
        }

        #endregion

        #region Skins

        /// <summary>
        /// Carries the label of the skin field whose setup threw, with the real error as
        /// InnerException.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException) { }
        }

        /// <summary>
        /// Runs one field assignment and rethrows any failure wrapped with the label, which the
        /// outer catch then logs; a null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception exception)
            {
                throw new FieldException(message, exception);
            }
        }

        /// <summary>
        /// Hook body that never calls orig, so SkinDef.Awake does nothing while it is installed.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {
        }

        /// <summary>
        /// The no-op Awake hook covers only the ScriptableObject.CreateInstance&lt;SkinDef&gt; call
        /// inside the builder and is removed afterwards, so other SkinDefs keep their normal Awake.
        /// </summary>
        private static void BodyCatalogInit()
        {
            MethodInfo skinDefAwakeMethod = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            HookEndpointManager.Add(skinDefAwakeMethod, new Action<Action<SkinDef>, SkinDef>(Nothing));

            AddDeputyBodyKurisuSkinSkin();

            HookEndpointManager.Remove(skinDefAwakeMethod, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        private static void AddDeputyBodyKurisuSkinSkin()
        {
            string modelBaseName = "DeputyBody";
            string skinName = "KurisuSkin";

            try
            {
                GameObject modelPrefab = BodyCatalog.FindBodyPrefab(modelBaseName);
                if (!modelPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{modelBaseName}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = modelPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{modelBaseName}\" because it doesn't have \"ModelLocator\" component");
                    return;
                }

                // A missing modelTransform throws here and is reported by the generic catch.
                GameObject model = modelLocator.modelTransform.gameObject;

                ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{modelBaseName}\" because it doesn't have \"ModelSkinController\" component");
                    return;
                }

                // Includes inactive children, so the fixed indices used below count inactive
                // renderers too.
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                void Icon()
                {
                    skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\Kurisu\\Icons\\KurisuSkinIcon.png");
                }

                // Each labelled step below reports its label if it throws, e.g. a bad index in
                // Renderer Infos logs "Field causing issue: Renderer Infos".
                TryCatchThrow("Icon", Icon);

                skin.name = skinName;
                skin.nameToken = "QUABEZA_SKIN_KURISUSKIN_NAME";
                skin.rootObject = model;
                void BaseSkins()
                {
                    skin.baseSkins = new SkinDef[]
                    {
                        skinController.skins[0]
                    };
                }
                // With an empty skins array, index 0 throws and the failure is reported as "Base
                // Skins".
                TryCatchThrow("Base Skins", BaseSkins);

                void UnlockableName()
                {
                    // FirstOrDefault yields null when no unlockable has that cachedName, which
                    // leaves unlockableDef null instead of throwing.
                    skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Ocelot");
                }
                TryCatchThrow("Unlockable Name", UnlockableName);

                void GameObjectActivations()
                {
                    skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                }
                TryCatchThrow("Game Object Activations", GameObjectActivations);

                void RendererInfos()
                {
                    skin.rendererInfos = new CharacterModel.RendererInfo[]
                    {
                    new CharacterModel.RendererInfo
                    {
                            // Loading an already-loaded asset returns the same Material, so this
                            // one carries the HGStandard shader set in ReplaceShaders, whichever
                            // of the two runs first.
                            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/Kurisu.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers[0],
                    },
                    new CharacterModel.RendererInfo
                    {
                            defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/star.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers[5],
                    }
                    };
                }
                TryCatchThrow("Renderer Infos", RendererInfos);

                void MeshReplacements()
                {
                    skin.meshReplacements = new SkinDef.MeshReplacement[]
                    {
                    new SkinDef.MeshReplacement
                    {
                            // Renderers 0 and 5 get bundled meshes; the other listed renderers get
                            // entries with a null mesh.
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Kurisu\\Meshes\\Kurisu-Casual_mesh.mesh"),
                            renderer = renderers[0]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[1]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[2]
                    },
                    
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[3]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\Kurisu\\Meshes\\Circle.mesh"),
                            renderer = renderers[5]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[6]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[7]
                    },
                    new SkinDef.MeshReplacement
                    {
                            mesh = null,
                            renderer = renderers[8]
                    }
                    };
                }
                TryCatchThrow("Mesh Replacements", MeshReplacements);

                void MinionSkinReplacements()
                {
                    skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                }
                TryCatchThrow("Minion Skin Replacements", MinionSkinReplacements);

                void ProjectileGhostReplacements()
                {
                    skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                }
                TryCatchThrow("Projectile Ghost Replacements", ProjectileGhostReplacements);

                // Add our new SkinDef to the skins the character body launches with.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                // Array.Resize copies into a new array one longer, e.g. 2 skins become 3 and the
                // new skin lands at index 2.
                skinController.skins[skinController.skins.Length - 1] = skin;

                // Because Resize allocated a new array, the catalog entry for this body is pointed
                // at it so the added skin is listed there.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(modelPrefab)] = skinController.skins;
            }
            catch (FieldException e)
            {
                // The field label and the inner exception are logged separately so the failing
                // step is visible.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{modelBaseName}\"");
                InstanceLogger.LogWarning("Field causing issue: " + e.Message);
                InstanceLogger.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                // Covers failures outside the labelled steps, such as the prefab lookup, model
                // access or skin array update.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{modelBaseName}\"");
                InstanceLogger.LogError(e);
            }
        }
        #endregion
    }
}

/*
 * Renders avatar and bike part prefabs, downloaded as asset bundles, into PNG icons. Start reads
 * the parts JSON for the bundle base URL, loads the platform manifest from local disk and wires
 * the UI. The UI supplies either one ID or a comma-separated list. For each ID, the previous
 * bundles and pending textures are dropped, then the main bundle and its manifest dependencies are
 * downloaded. ProcessPart then picks one or more IconCreatorPart setups by the part's category,
 * attaches and colors prefab instances on skeletons, and renders each setup into a 4096-pixel
 * render texture read back into ListToSave. SaveScreenshot shrinks each texture by four and writes
 * it under persistentDataPath/ExportedIcons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Assetbundles;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;


namespace Sydenor.UI.Utils
{
    public class IconCreatorManager : MonoBehaviour
    {
        /// <summary>
        /// Camera and parent setups picked by index in ProcessPart, which reads indexes 0 to 14, so
        /// the array needs at least fifteen entries.
        /// </summary>
        [SerializeField] private IconCreatorPart[] partsAray;
        [SerializeField] private Button exitButton;
        [SerializeField] private Button singleObjectsButton;
        [SerializeField] private Button multiObjectsButton;
        [SerializeField] private Button[] colorPickerButtons;
        [SerializeField] private Transform singleObjectsParent;
        [SerializeField] private Transform multiObjectsParent;
        [SerializeField] private TMP_InputField singleObjectsInput;
        [SerializeField] private TMP_InputField singleObjectsOverrideInput;
        [SerializeField] private TMP_InputField multiObjectsInput;
        [SerializeField] private TMP_InputField multiObjectsOverrideInput;
        [SerializeField] private Toggle singleObjectsOverrideToggle;
        [SerializeField] private Toggle multiObjectsOverrideToggle;
        [SerializeField] private Button processSingleButton;
        [SerializeField] private Button processMultibutton;
        [SerializeField] private RawImage preview;
        [SerializeField] private RawImage previewBackground;
        /// <summary>
        /// FillParts reads mainSkeletons[i] for every entry of activePart.Parents, so each skeleton
        /// array must be at least as long as the Parents array of any setup it is used with.
        /// </summary>
        [SerializeField] private CharacterMainSkeleton[] femaleSkeleton;
        [SerializeField] private CharacterMainSkeleton[] maleSkeleton;
        [SerializeField] private CharacterMainSkeleton[] femaleSkeletonBike;
        [SerializeField] private CharacterMainSkeleton[] maleSkeletonBike;
        /// <summary>
        /// Setup currently shown. It stays null for categories with no setup, such as BodyType and
        /// Hair, and that keeps the process button disabled.
        /// </summary>
        private IconCreatorPart activePart;
        /// <summary>
        /// Filled once by LoadManifestAsync and read by DownloadDependencies to list the bundles
        /// the current ID needs.
        /// </summary>
        private AssetBundleManifest manifest;
        

        /// <summary>
        /// Every bundle loaded for the current ID. Each is unloaded with Unload(true) before the
        /// next ID, which also destroys the assets loaded from it.
        /// </summary>
        private List<AssetBundle> allBundles = new List<AssetBundle>();
        /// <summary>
        /// Full-size readbacks waiting to be written. SaveScreenshot and the reload paths destroy
        /// them, because Texture2D objects are not freed on their own.
        /// </summary>
        private List<Texture2D> ListToSave = new List<Texture2D>();

        /// <summary>
        /// Base URL parsed out of the parts JSON by GetAllAvailableParts.
        /// </summary>
        private string AssetBundleUrl;
        /// <summary>
        /// ID currently loaded. PrepareSinglePart skips the download when the input still equals
        /// it, so clearing it forces a reload.
        /// </summary>
        private string lastDisplayID;
        private string platformDirectoryName;
        
        private GameObject currentPrefab;
        /// <summary>
        /// Null until the first ProcessPart, which is why its cleanup loop uses a null-conditional
        /// count.
        /// </summary>
        private List<MeshRenderer> allActiveObjects;
        private List<SkinnedMeshRenderer> allActiveSkinned = new List<SkinnedMeshRenderer>();

        /// <summary>
        /// Color render plus two renders of the same part from cameras used to recover alpha; all
        /// three share RenderSize.
        /// </summary>
        private RenderTexture texture;
        private RenderTexture textureTransparencyBlack;
        private RenderTexture textureTransparencyWhite;
        private PartType partType;
        private CharacterMainSkeleton[] mainSkeletons;

        /// <summary>
        /// Fallback hex color used when there is no override and the parts JSON has no entry for
        /// the ID.
        /// </summary>
        private string colorHash = "6f10e7";
        private string overrideColor;
        private bool overrideColorIsOn;
        private string json;
        /// <summary>
        /// Shader property ID looked up once, so SetPartColor does not hash the name per renderer.
        /// </summary>
        private int colorParameter = Shader.PropertyToID("_ColorCustom");
        
        private const int Upscale = 4;
        /// <summary>
        /// Renders are made at four times the output size and averaged down: 4 * 1024 = 4096 pixels
        /// per side, giving 1024-pixel PNGs.
        /// </summary>
        private const int RenderSize = Upscale * 1024;

        [SerializeField] private TMP_Text ErrorLineSingle;
        [SerializeField] private TMP_Text ErrorLineMulti;
        [SerializeField] private TMP_Text ProgressLine;
        private TMP_Text ErrorLine;
        /// <summary>
        /// True only around one Frame render. That texture is shrunk once in RenderActivePart and
        /// again in SaveScreenshot, so 4096 becomes 1024 and then 256. The camera's own background
        /// color is also kept for it.
        /// </summary>
        private bool RenderExtraDownscaled;


        private void Start()
        {
            var platform = AssetPlatformHelper.GetAssetPlatform();
            // Render targets are created before any listener can trigger a render. The 24-bit
            // depth buffer lets the cameras depth-test.
            texture = new RenderTexture(RenderSize, RenderSize, depth: 24);
            textureTransparencyBlack = new RenderTexture(RenderSize, RenderSize, depth: 24);
            textureTransparencyWhite = new RenderTexture(RenderSize, RenderSize, depth: 24);

            

            platformDirectoryName = AssetPlatformHelper.GetString(platform);
           
            // Reads the parts file synchronously, so a missing file throws here and the listeners
            // below are never added.
            GetAllAvailableParts();

            // Drops any bundles still loaded in the process before the manifest bundle is loaded,
            // so the same bundle is not loaded twice.
            AssetBundle.UnloadAllAssetBundles(true);
            exitButton.onClick.AddListener(() => Application.Quit());
            singleObjectsButton.onClick.AddListener(() =>
            {
                singleObjectsParent.gameObject.SetActive(true);
                multiObjectsParent.gameObject.SetActive(false);
                singleObjectsButton.interactable = false;
                multiObjectsButton.interactable = true;
                // Both modes share overrideColorIsOn and overrideColor, so switching mode copies
                // that mode's toggle and text and points ErrorLine at that mode's label.
                overrideColorIsOn = singleObjectsOverrideToggle.isOn;
                overrideColor = singleObjectsOverrideInput.text;
                ErrorLine = ErrorLineSingle;
            });
            multiObjectsButton.onClick.AddListener(() =>
            {
                singleObjectsParent.gameObject.SetActive(false);
                multiObjectsParent.gameObject.SetActive(true);
                singleObjectsButton.interactable = true;
                multiObjectsButton.interactable = false;
                overrideColorIsOn = multiObjectsOverrideToggle.isOn;
                overrideColor = multiObjectsOverrideInput.text;
                ErrorLine = ErrorLineMulti;
            });
            singleObjectsOverrideToggle.onValueChanged.AddListener(a =>
            {
                singleObjectsOverrideInput.gameObject.SetActive(singleObjectsOverrideToggle.isOn);
                overrideColorIsOn = singleObjectsOverrideToggle.isOn;
            });
            multiObjectsOverrideToggle.onValueChanged.AddListener(a =>
            {
                multiObjectsOverrideInput.gameObject.SetActive(multiObjectsOverrideToggle.isOn);
                overrideColorIsOn = multiObjectsOverrideToggle.isOn;
            });
            singleObjectsOverrideInput.onEndEdit.AddListener(a =>
            {
                // Clearing the ID makes PrepareSinglePart reload the same part, so the new
                // override color gets applied to freshly instantiated models.
                lastDisplayID = "";
                overrideColor = singleObjectsOverrideInput.text;
                PrepareSinglePart();
            });
            processMultibutton.onClick.AddListener(() => { DownloadAndSaveMultipleIcons(); });
            // Multi mode only stores the text; it takes effect on the next batch run.
            multiObjectsOverrideInput.onEndEdit.AddListener(a => { overrideColor = multiObjectsOverrideInput.text; });
            singleObjectsInput.onEndEdit.AddListener(a => { PrepareSinglePart(); });
            for (int i = 0; i < colorPickerButtons.Length; i++)
            {
                // Copies the loop counter so each lambda captures its own index rather than the
                // final value of i.
                int index = i;
                colorPickerButtons[index].onClick.AddListener(() =>
                {
                    previewBackground.color = colorPickerButtons[index].image.color;
                });
            }

            processSingleButton.onClick.AddListener(()=>
            {
                SaveScreenshot();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            });

            // LoadManifestAsync contains no await, so the manifest is loaded synchronously before
            // Start continues. Any exception is captured in the returned Task, which is not
            // awaited here.
            InitAsync();

            // Stays disabled until ProcessPart finds a setup for a loaded part.
            processSingleButton.interactable = false;
            ErrorLine = ErrorLineSingle;
        }

        /// <summary>
        /// Reloads only when the input differs from the loaded ID. Old bundles and pending textures
        /// are released first, so the next render starts from an empty ListToSave. The stored ID is
        /// trimmed, but the comparison uses the untrimmed text.
        /// </summary>
        private void PrepareSinglePart()
        {
            if (singleObjectsInput.text != null && singleObjectsInput.text != lastDisplayID)
            {
                for (int i = 0; i < allBundles.Count; i++)
                {
                    allBundles[i].Unload(true);
                }

                ErrorLine.gameObject.SetActive(false);
                allBundles.Clear();
                for (int i = 0; i < ListToSave.Count; i++)
                {
                    Destroy(ListToSave[i]);
                }
                ListToSave.Clear();
                lastDisplayID = singleObjectsInput.text.Trim();
                // Started without awaiting. Its result is ignored, and failures show up only
                // through ErrorLine.
                DownloadPrefabsAsync();
            }
            else
            {
                if (singleObjectsInput.text == null)
                {
                    ErrorLine.gameObject.SetActive(true);
                    ErrorLine.text = "Input is empty";
                }
            }
        }
        
        public async Task InitAsync(CancellationToken ct = default)
        {
            await LoadManifestAsync(ct);
        }

        /// <summary>
        /// Reads each renderer's existing property block first, so other per-renderer overrides are
        /// kept and only the custom color changes. Destroyed renderers compare equal to null in
        /// Unity and are skipped.
        /// </summary>
        private void SetPartColor(List<MeshRenderer> allRenderers, Color color)
        {

            if (allRenderers == null) return;
            
            
            foreach (MeshRenderer rend in allRenderers.Where(x => x != null))
            {
                var block = new MaterialPropertyBlock();
                rend.GetPropertyBlock(block);
                block.SetColor(colorParameter, color);
                
                rend.SetPropertyBlock(block);
                
            }
        }
        
        /// <summary>
        /// Same as the MeshRenderer overload, but for skinned renderers collected from the LOD
        /// data.
        /// </summary>
        private void SetPartColor(List<SkinnedMeshRenderer> allRenderers, Color color)
        {
            if (allRenderers == null) return;

            foreach (SkinnedMeshRenderer rend in allRenderers.Where(x => x != null))
            {
                var block = new MaterialPropertyBlock();
                rend.GetPropertyBlock(block);
                block.SetColor(colorParameter, color);
                
                rend.SetPropertyBlock(block);
            }
        }

        private void GetAllAvailableParts()
        {
            
            // The file is scanned by character positions, not parsed as JSON. The text in json is
            // kept for the per-ID color lookup in AssignModelToBone.
            string PartsFilePath = AppConfig.LargeDataDir + "/garage/avatar_parts/all_parts_id.json";
            json = File.ReadAllText(PartsFilePath);
            int subst = json.IndexOf(":") + 3;
            // The value starts three characters after the first colon and ends two characters
            // before the first comma. For {"base": "A/B/", the colon is at 7, so the start is 10;
            // the comma is at 15, so the length is 15 - 2 - 10 = 3, giving "A/B". The closing
            // quote and trailing slash are dropped.
            AssetBundleUrl = json.Substring(subst, json.IndexOf(",") - 2 - subst);
            AssetBundleUrl = AssetBundleUrl.Replace("ExportedAssetbundles", "ExportedAssetbundles2021");

        }
        
        /// <summary>
        /// Rebuilds alpha for pixels the color camera left fully transparent, using the black- and
        /// white-background renders. The result is blitted back into texture so RenderActivePart
        /// reads back the corrected image.
        /// </summary>
        private void RefreshTransparency()
        {
            Color[] allValuesBlack;
            Color[] allValuesWhite;
            Color[] allValuesColor;
            RenderTexture.active = textureTransparencyBlack;
            Texture2D tempTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, mipChain: false);
            tempTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            tempTexture.Apply();
            allValuesBlack = tempTexture.GetPixels();
            // GetPixels returns a copy, so the temporary texture can be destroyed right after
            // reading.
            Destroy(tempTexture);
            
            RenderTexture.active = textureTransparencyWhite;
            tempTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, mipChain: false);
            tempTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            tempTexture.Apply();
            allValuesWhite = tempTexture.GetPixels();
            Destroy(tempTexture);
            
            RenderTexture.active = texture;
            tempTexture = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, mipChain: false);
            tempTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
            tempTexture.Apply();
            allValuesColor = tempTexture.GetPixels();


            for (int i = 0; i < allValuesBlack.Length; i++)
            {
                // Pixels that already have alpha are left unchanged; only fully transparent ones
                // are estimated.
                if (allValuesColor[i].a == 0)
                {
                    // Darkness over white plus brightness over black approximates coverage. For
                    // white (0.6,0.7,0.8) and black (0.2,0.1,0.3), colorA is 1 - 0.6 = 0.4 and
                    // colorB is 0.3, so alpha becomes 0.7.
                    float colorA = 1 - Mathf.Min(allValuesWhite[i].r, allValuesWhite[i].g, allValuesWhite[i].b);
                    float colorB = Mathf.Max(allValuesBlack[i].r, allValuesBlack[i].g, allValuesBlack[i].b);

                    allValuesColor[i].a = Mathf.Clamp01((colorA + colorB));
                }
            }
            tempTexture.SetPixels(allValuesColor);
            tempTexture.Apply();
            Graphics.Blit(tempTexture, texture);
            Destroy(tempTexture);

        }
        /// <summary>
        /// Processes the IDs one after another, since every ID reuses allBundles, ListToSave and
        /// the shared part objects. The token parameter is not passed on.
        /// </summary>
        private async Task DownloadAndSaveMultipleIcons(CancellationToken ct = default)
        {

            if (!string.IsNullOrEmpty(multiObjectsInput.text))
            {
                ErrorLine.gameObject.SetActive(false);
                // "a, ,b" becomes ["a","b"]. Whitespace-only entries survive the split but are
                // removed after trimming.
                string[] result = multiObjectsInput.text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
                ProgressLine.gameObject.SetActive(true);
                int count = 0;
                
                foreach (var VARIABLE in result)
                {
                    // Shows the count before incrementing, so the first ID reads 0 / 2.
                    ProgressLine.text = $"Progress {count++} / {result.Length}";
                    for (int i = 0; i < allBundles.Count; i++)
                    {
                        allBundles[i].Unload(true);
                    }

                    allBundles.Clear();
                    for (int i = 0; i < ListToSave.Count; i++)
                    {
                        Destroy(ListToSave[i]);
                    }
                    ListToSave.Clear();
                    lastDisplayID = VARIABLE;

                    // If the main download fails, ListToSave has already been cleared and
                    // ProcessPart is never reached, so SaveScreenshot writes no files for that ID.
                    await DownloadPrefabsAsync();
                    SaveScreenshot();

                    await Task.Yield();

                }
                

                ProgressLine.text = $"All icons ({result.Length}) exported";

            }
            else
            {
                ErrorLine.gameObject.SetActive(true);
                ErrorLine.text = "Input is empty";
            }
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
        /// <summary>
        /// The platform manifest bundle comes from local disk, not from AssetBundleUrl.
        /// Unload(false) frees the bundle but keeps the loaded manifest object usable. On failure,
        /// Unload(true) drops everything before throwing.
        /// </summary>
        private async Task LoadManifestAsync (CancellationToken ct)
        {
            AssetBundle loadedAssetBundle = AssetBundle.LoadFromFile(AppConfig.LargeDataDir + "/garage/avatar/" + platformDirectoryName);

            if (loadedAssetBundle == null)
            {
                throw new Exception("Loading manifest asset bundle failed.");
            }

            manifest = loadedAssetBundle.LoadAsset <AssetBundleManifest>("AssetBundleManifest");
            if (manifest == null)
            {
                loadedAssetBundle.Unload(true);
                throw new Exception("Loading manifest asset bundle failed.");
            }

            loadedAssetBundle.Unload(false);
        }


        /// <summary>
        /// Fetches the bundle named after lastDisplayID and its dependencies, loads the dependency
        /// assets, and then calls ProcessPart. It returns false on timeout or on a failed main
        /// download, and otherwise returns whether every dependency succeeded. ProcessPart still
        /// runs when a dependency fails.
        /// </summary>
        public async Task<bool> DownloadPrefabsAsync(CancellationToken ct = default)
        {
            string assetId = lastDisplayID;
            var relativePath = AssetBundleUrl + "/" + platformDirectoryName + "/" + assetId;
            using (var www = UnityWebRequestAssetBundle.GetAssetBundle(relativePath))
            {
                // The three-second timeout is linked with the caller's token and covers only the
                // main request, which is polled once per yield. Dependency downloads are not
                // bounded by it.
                using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(3)))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token))
                {
                    var operation = www.SendWebRequest();

                    while (!operation.isDone)
                    {
                        await Task.Yield();

                        if (linkedCts.Token.IsCancellationRequested)
                        {
                            www.Abort();
                            ErrorLine.text = "Download timed out or cancelled.";
                            ErrorLine.gameObject.SetActive(true);
                            // Hides the stale preview so the previous part is not shown for an ID
                            // that failed to load.
                            preview.gameObject.SetActive(false);
                            return false;
                        }
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        ErrorLine.text = "Download failed: " + relativePath;
                        ErrorLine.gameObject.SetActive(true);
                        return false;
                    }

                    AssetBundle mainBundle = DownloadHandlerAssetBundle.GetContent(www);
                    if (!mainBundle)
                    {
                        ErrorLine.text = "No Asset on link: " + relativePath;
                        ErrorLine.gameObject.SetActive(true);
                        return false;
                    }

                    // Dependencies are appended to allBundles before the main bundle. That way
                    // LoadAssetsType bulk-loads only dependencies.
                    var dependenciesDownloaded = await DownloadDependencies(assetId, ct);
                   
                    // Loads textures, shaders, materials and models in that order, by bundle-name
                    // prefix, so assets referenced by later bundles are already in memory.
                    LoadAssetsType("tex_");
                    LoadAssetsType("sha_");
                    LoadAssetsType("mat_");
                    LoadAssetsType("mod_");
                    
                    allBundles.Add(mainBundle);
                    
                    currentPrefab = mainBundle.LoadAsset<GameObject>(assetId);
                    ProcessPart();
                   
                    return dependenciesDownloaded;
                }
            }

        }

        /// <summary>
        /// A bundle whose name matches none of the prefixes is never bulk-loaded.
        /// </summary>
        private void LoadAssetsType(string typeString)
        {
            for (int i = 0; i < allBundles.Count; i++)
            {
                if (allBundles[i].name.StartsWith(typeString))
                {
                    allBundles[i].LoadAllAssets();
                }
            }
        }

        /// <summary>
        /// GetAllDependencies includes indirect dependencies. All requests start at once, and each
        /// adds its bundle to allBundles when it completes, so list order follows completion order.
        /// An empty dependency list yields true, because All on no elements is true.
        /// </summary>
        private async Task<bool> DownloadDependencies(string assetId, CancellationToken ct = default)
        {
            var tasks = manifest.GetAllDependencies(assetId)
                .Select(async a =>
                {
                    try
                    {
                        var relativePath = AssetBundleUrl + "/" + platformDirectoryName + "/" + a;
                        var www = UnityWebRequestAssetBundle.GetAssetBundle(relativePath);
                        await www.SendWebRequest();

                        allBundles.Add(DownloadHandlerAssetBundle.GetContent(www));
                        return true;
                    }
                    catch (Exception)
                    {
                        // Any exception makes this dependency report false without stopping the
                        // others.
                        return false;
                    }
                });
            return (await Task.WhenAll(tasks)).All(x => x);
        }

        /// <summary>
        /// Returns the first entry in array order found inside input, so an entry that contains
        /// another must come before it to be chosen.
        /// </summary>
        private string FindMatchingSubstring(string[] substrings, string input)
        {
            foreach (String str in substrings)
            {
                if (input.Contains(str))
                {
                    return str;
                }
            }

            return null; // If no match is found
        }


        private void ProcessPart()
        {
            String NameOfPart = currentPrefab.name;
            var category = FindMatchingSubstring(AvatarConstants.AllCategoriesStrings, NameOfPart);
            // The gender marker in the prefab name picks the character skeletons, and the bike
            // skeletons for frames.
            bool female = currentPrefab.name.Contains("_biker-female_");
            mainSkeletons = female ? femaleSkeleton : maleSkeleton;
            // Processing continues after a missing category, so whatever StringToPartType returns
            // for null decides the setup.
            if (category == null)
            {
                ErrorLine.gameObject.SetActive(true);                
                ErrorLine.text = "No Category for " + NameOfPart;
            }

            // Hides the previous setup and destroys renderers kept from the last part before new
            // instances are attached.
            if (activePart)
            {
                activePart.gameObject.SetActive(false);
                activePart = null;
            }
                
            for (int i=0; i < allActiveObjects?.Count; i++)
            {
                Destroy(allActiveObjects[i].gameObject);
            }

            allActiveObjects = new List<MeshRenderer>();

            for (int i = 0; i < allActiveSkinned.Count; i++)
            {
                Destroy(allActiveSkinned[i].gameObject);
            }

            allActiveSkinned.Clear();

            partType = AvatarConstants.StringToPartType(category);
            RenderExtraDownscaled = false;
            switch (partType)
            {
                // A frame produces four renders in ListToSave: setup 3 on character skeletons,
                // then setups 9, 14 and 10 on bike skeletons. Setup 14 is shrunk once more. Setup
                // 10 is rendered by the call after the switch, so the files are numbered _0 to _3.
                case PartType.Frame:
                    activePart = partsAray[3];
                    FillParts(mainSkeletons, false);
                    RenderActivePart();
                    mainSkeletons = female ? femaleSkeletonBike : maleSkeletonBike;
                    activePart.gameObject.SetActive(false);
                    activePart = partsAray[9];
                    FillParts(mainSkeletons, false);
                    RenderActivePart();
                    activePart.gameObject.SetActive(false);
                    activePart = partsAray[14];
                    FillParts(mainSkeletons, false);
                    RenderExtraDownscaled = true;
                    RenderActivePart();
                    RenderExtraDownscaled = false;
                    activePart.gameObject.SetActive(false);
                    activePart = partsAray[10];
                    FillParts(mainSkeletons, false);
                    break;
                case PartType.Wheels:
                    activePart = partsAray[5];
                    FillWheels();
                    break;
                case PartType.Jersey:
                    if (female)
                    {
                        activePart = partsAray[7];
                        FillParts(mainSkeletons, true);
                    }
                    else
                    {
                        activePart = partsAray[11];
                        FillParts(mainSkeletons, true);
                    }
                    break;
                case PartType.Bibs:
                    if (female)
                    {
                        activePart = partsAray[12];
                        FillParts(mainSkeletons, true);
                    }
                    else
                    {
                        activePart = partsAray[8];
                        FillParts(mainSkeletons, true);
                    }
                    break;
                case PartType.Helmet:
                    if (female)
                    {
                        activePart = partsAray[13];
                        FillParts(mainSkeletons, true);
                    }
                    else
                    {
                        activePart = partsAray[4];                        
                        FillParts(mainSkeletons, true);
                    }
                    break;
                case PartType.Glasses:
                    activePart = partsAray[2];
                    FillParts(mainSkeletons, true);
                    break;
                case PartType.Shoes:
                    activePart = partsAray[6];
                    FillParts(mainSkeletons, true);
                    break;
                case PartType.Watch:
                    activePart = partsAray[0];
                    FillParts(mainSkeletons, true);
                    break;
                case PartType.Gloves:
                    activePart = partsAray[1];
                    FillParts(mainSkeletons, true);
                    break;
                case PartType.BodyType:
                    break;
                case PartType.Hair:
                    break;
                
                default: break;
           }
            
            // A UnityEngine.Object converts to false when null, so the button is enabled only when
            // a setup was chosen.
            processSingleButton.interactable = activePart;
            RenderActivePart();
        }

        /// <summary>
        /// Renders activePart once into texture, fixes alpha when the setup has black and white
        /// cameras, and reads the result into a new Texture2D. That texture is added to ListToSave
        /// and shown in the single-mode preview.
        /// </summary>
        private void RenderActivePart()
        {
            if (activePart)
            {             
                activePart.gameObject.SetActive(true);
                activePart.Camera.targetTexture = texture;
                activePart.Camera.clearFlags = CameraClearFlags.SolidColor;
                if (!RenderExtraDownscaled)
                {
                    activePart.Camera.backgroundColor = Color.clear;
                }
                // Disabling the camera stops it from rendering every frame; it renders only on the
                // explicit call below.
                activePart.Camera.enabled = false;
                activePart.Camera.Render();
                
                if (activePart.CameraBlack && activePart.CameraWhite)
                {
                    activePart.CameraBlack.targetTexture = textureTransparencyBlack;
                    activePart.CameraBlack.Render();
                    activePart.CameraWhite.targetTexture = textureTransparencyWhite;
                    activePart.CameraWhite.Render();
                    RefreshTransparency();
                }

                RenderTexture.active = texture;
                var tempTexture = new Texture2D(texture.width, texture.height,TextureFormat.RGBA32, mipChain: false);
                tempTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height),0,0);
                tempTexture.Apply();
                // Frees the GPU memory after readback; Unity recreates the texture when a camera
                // next renders into it.
                texture.Release();
                if (RenderExtraDownscaled)
                {
                    var fullTexture = tempTexture;
                    tempTexture = DownscaleTexture(fullTexture);
                    Destroy(fullTexture);
                }
                ListToSave.Add(tempTexture);

                if (singleObjectsParent.gameObject.activeSelf)
                {
                    preview.texture = tempTexture;
                    preview.gameObject.SetActive(true);
                }


            }
        }
        /// <summary>
        /// Writes each pending texture as &lt;prefab name&gt;_&lt;index&gt;.png, overwriting files
        /// with the same name. Each texture is shrunk by Upscale, and both the full-size source and
        /// the shrunk copy are destroyed afterwards.
        /// </summary>
        private void SaveScreenshot()
        {
            string folderPath = Path.Combine(Application.persistentDataPath, "ExportedIcons");

            // Check if the folder exists, and create it if it doesn't
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            for (int i = 0; i < ListToSave.Count; i++)
            {
                string filename = currentPrefab.name + "_" + i + ".png";
                
                // Create the full file path within the folder
                string filePath = Path.Combine(folderPath, filename);
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    Texture2D TempTex = DownscaleTexture(ListToSave[i]);
                    Destroy(ListToSave[i]);
                    // Convert the Texture2D screenshot to PNG format
                    BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                    binaryWriter.Write(TempTex.EncodeToPNG());
                    Destroy(TempTex);
                }

            }
            ListToSave.Clear();
        }
        
        /// <summary>
        /// Box filter: each output pixel is the average of an Upscale by Upscale block. Output (x,
        /// y) averages source columns x*4 to x*4+3 and rows y*4 to y*4+3, and a 4096 source gives
        /// 1024. Integer division drops leftover edges, so a width of 4099 also gives 1024.
        /// </summary>
        public static Texture2D DownscaleTexture(Texture2D source)
        {
            int targetWidth = source.width / Upscale;
            int targetHeight = source.height / Upscale;

            Texture2D targetTexture = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);

            float pixelsInBlock = Upscale * Upscale;
    
            for (int y = 0; y < targetHeight; y++)
            {
                for (int x = 0; x < targetWidth; x++)
                {
                    Color blendedColor = Color.clear;

                    for (int i = 0; i < Upscale; i++)
                    {
                        for (int j = 0; j < Upscale; j++)
                        {
                            int sourceX = x * Upscale + j;
                            int sourceY = y * Upscale + i;
                            blendedColor += source.GetPixel(sourceX, sourceY);
                        }
                    }
                    blendedColor /= pixelsInBlock;
                    targetTexture.SetPixel(x, y, blendedColor);
                }
            }

            targetTexture.Apply();
            return targetTexture;
        }

        /// <summary>
        /// Creates one prefab instance per parent transform and pairs it with the skeleton at the
        /// same index. The human flag chooses character bones or bike bones.
        /// </summary>
        private void FillParts(CharacterMainSkeleton[] mainSkeletons, bool human)
        {
    
            for (int i = 0; i < activePart.Parents.Length; i++)
            {
                AssignModelToBone(Instantiate(currentPrefab), mainSkeletons[i], activePart.Parents[i], human);
            }

        }
        /// <summary>
        /// Wheels are parented directly with no skeleton or recoloring. Their LOD0 renderers are
        /// recorded for cleanup, and renderers of every other LOD are destroyed so only LOD0 shows
        /// up in the render.
        /// </summary>
        private void FillWheels()
        {
            
            for (int i = 0; i < activePart.Parents.Length; i++)
            {
                var tempModel = Instantiate(currentPrefab, activePart.Parents[i]).GetComponent<CharacterPartData>();
                var modelParts = tempModel.LodLevels[0];
                for (int j = 0; j < modelParts.MeshRenderers.Count; j++)
                {
                    allActiveObjects.Add(modelParts.MeshRenderers[j]);

                }

                for (int j = 1; j < tempModel.LodLevels.Length; j++)
                {
                    foreach (var r in tempModel.LodLevels[j].LodRenderers)
                    {
                        Destroy(r.gameObject);
                    }

                }
            }

        }

        /// <summary>
        /// Moves the skeleton under parent, remaps the model's skinned renderers onto the
        /// skeleton's bones, hangs its mesh renderers on bones, colors both, then destroys the
        /// leftover model root. Renderers moved out earlier survive, because they are no longer its
        /// children.
        /// </summary>
        private void AssignModelToBone(GameObject loadedModel, CharacterMainSkeleton mainSkeleton,
            Transform parent, bool human)
        {

            mainSkeleton.transform.parent = parent;
            mainSkeleton.transform.localRotation = Quaternion.identity;
            mainSkeleton.transform.localScale = Vector3.one;
            mainSkeleton.transform.localPosition = Vector3.zero;


            loadedModel.transform.parent = parent;
            loadedModel.transform.localRotation = Quaternion.identity;
            loadedModel.transform.localScale = Vector3.one;
            // The model root is offset 100 units down while its renderers are moved onto the
            // skeleton.
            loadedModel.transform.localPosition = -100 * Vector3.up;

            CharacterPartData partData = loadedModel.GetComponent<CharacterPartData>();

            CharacterPartData.LodData lodData = partData.LodLevels[0];
            for (int i = 0; i < lodData.MeshRenderers.Count; i++)
            {
                allActiveObjects.Add(lodData.MeshRenderers[i]);

            }
            for (int i = 1; i < partData.LodLevels.Length; i++)
            {
                foreach (var r in partData.LodLevels[i].LodRenderers)
                {
                    Destroy(r.gameObject);
                }

            }

            Transform[] bones;
            if (human)
            {
                bones = mainSkeleton.BonesCharacter;
            }
            else
            {
                bones = mainSkeleton.BonesBike;
            }

            foreach (CharacterPartData.SkinnedMeshIndexedRenderer r in lodData.SkinnedMeshRenderers)
            {
                try
                {
                    // Skinned renderers are reparented to this manager so that destroying
                    // loadedModel at the end does not take them with it.
                    r.SkinnedMeshRenderer.transform.parent = transform;
                    allActiveSkinned.Add(r.SkinnedMeshRenderer);

                    Transform[] subsetBones = new Transform[r.SkinnedMeshRenderer.bones.Length];
    
                    // Re-mapping bone indexes from subset, lodSubset, etc to character main subset
                    for (int i = 0; i < r.Indexes.Length; ++i)
                    {
                        // Indexes maps each renderer bone slot to a skeleton bone. For Indexes
                        // [5,2], the renderer gets bones[5] and bones[2].
                        subsetBones[i] = bones[r.Indexes[i]];
                    }

                    r.SkinnedMeshRenderer.bones = subsetBones;
                    // A negative RootIndex means the first remapped bone is used as the root.
                    Transform rootBone = r.RootIndex < 0 ? subsetBones[0] : bones[r.RootIndex];
                    r.SkinnedMeshRenderer.rootBone = rootBone;
                }
                catch (Exception e)
                {
                    ErrorLine.gameObject.SetActive(true);
                    ErrorLine.text = "Error: " + e.Message;
                }
            }


            for (int i = 0; i < lodData.MeshRenderersIndexes.Count; i++)
            {
                // Passing false keeps the renderer's local position, rotation and scale relative
                // to its new bone.
                lodData.MeshRenderers[i].transform.SetParent(bones[lodData.MeshRenderersIndexes[i]], false);

            }
            // Only reports the empty override; the color falls back to the JSON or default value
            // below.
            if(overrideColorIsOn && overrideColor.IsNullOrEmpty())
            {
                ErrorLine.gameObject.SetActive(true);
                ErrorLine.text = "Override color hash is empty.";
            }
            string hash = colorHash;
            if (overrideColorIsOn && !overrideColor.IsNullOrEmpty())
            {
                hash = overrideColor;
            }
            else
            {
                // Finds the first occurrence of the ID anywhere in the file and takes the first
                // list element after the next '['. For ["ff0000", the substring stops one
                // character before the comma, giving "ff0000 with its opening quote, and removing
                // quotes leaves ff0000.
                int subst = json.IndexOf(lastDisplayID);
                if (subst >= 0)
                {
                    subst = json.IndexOf("[", subst) + 1;
                    int color = Math.Min(json.IndexOf(",", subst), (json.IndexOf("]", subst))) - 1;
                    hash = json.Substring(subst, color - subst).Replace("\"", "").Trim();

                }
            }

            Color color2 = ColorUtils.FromHex(hash);
            
            SetPartColor(lodData.MeshRenderers, color2);
            SetPartColor((from s in lodData.SkinnedMeshRenderers select s.SkinnedMeshRenderer).ToList(), color2);

            // Removes the instance root and any children not moved out above, such as the
            // destroyed LOD renderers.
            Destroy(loadedModel.gameObject);
        }
    }
}

/*
 * Runs the ship designer scene: it builds the component and module menus from Factory's loaded
 * modules and lets the player place, grab and insert hard modules into a single chain that forms
 * the ship. It also saves and loads that chain as text files. The ship is a doubly linked list.
 * Each HardModuleInstance points to a front and a back NodeInstance, each node points to the
 * module in front of it and the module behind it, and dship.firstHardModule is the head. Update
 * raycasts from the cursor every frame; InsertHardModule and GrabHardModuleFromShip relink the
 * chain, and the Reorder methods then walk it to recompute world positions. Serialize and
 * Deserialize follow the same links from the head backwards, and LoadShipFromFile clears the old
 * ship before rebuilding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using Ixmetro.ShipDesigner.ShipDatastructure;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using UnityVector3 = UnityEngine.Vector3;

namespace Ixmetro.ShipDesigner
{
    public class ShipDesigner : MonoBehaviour
    {
        
        /// <summary>
        /// Update moves this sideways and tilts it while the right mouse button is held; the two
        /// speeds below scale mouse axis input per second.
        /// </summary>
        [SerializeField]
        private Transform cameraholder = default;
        [SerializeField]
        private float cameraMoveSpeed = 1;
        [SerializeField]
        private float cameraRotateSpeed = 1;
        /// <summary>
        /// ComponentsPanel and ModulesPanel are shown one at a time; the two tab buttons toggle
        /// them and disable whichever tab is active.
        /// </summary>
        [SerializeField]
        private RectTransform ComponentsPanel = default;
        [SerializeField]
        private RectTransform ModulesPanel = default;
        [SerializeField]
        private Button ComponentsButton = default;
        [SerializeField]
        private Button ModulesButton = default;
        [SerializeField]
        private Button SaveButton = default;
        [SerializeField]
        private Button ArchiveButton = default;
        [SerializeField]
        private Button ExitButton = default;
        /// <summary>
        /// Confirm, cancel and load buttons of the archive panel; Save and Load are shown
        /// alternately, depending on whether the panel was opened for saving or loading.
        /// </summary>
        [SerializeField]
        private Button ShipArchiveSaveButton = default;
        [SerializeField]
        private Button ShipArchiveCancelButton = default;
        [SerializeField]
        private Button ShipArchiveLoadButton = default;
        [SerializeField]
        private RectTransform ShipArchivePanel = default;
        /// <summary>
        /// Parent of the archive entries; PopulateShipView destroys its children and resizes it to
        /// fit the new list.
        /// </summary>
        [SerializeField]
        private RectTransform ShipArchiveContent = default;
        /// <summary>
        /// Templates for the generated menu entries; the left and right button prefabs alternate to
        /// form two columns inside each category panel.
        /// </summary>
        [SerializeField]
        private GameObject PrefabComponentPanel = default;
        [SerializeField]
        private GameObject PrefabComponentLeftButton = default;
        [SerializeField]
        private GameObject PrefabComponentRightButton = default;
        [SerializeField]
        private GameObject PrefabComponentSideButton = default;
        [SerializeField]
        private GameObject PrefabModuleButton = default;
        [SerializeField]
        private GameObject ShipButtonPrefab = default;
        [SerializeField]
        private GameObject NewShipButtonPrefab = default;
        /// <summary>
        /// Instantiated for every module and node placed in the world; the code expects the module
        /// prefab to carry HardModuleInstance, MeshFilter, MeshRenderer and MeshCollider, and the
        /// node prefab NodeInstance and MeshRenderer.
        /// </summary>
        [SerializeField]
        private GameObject PrefabHardModuleGameObject = default;
        [SerializeField]
        private GameObject PrefabNodeGameObject = default;

        //bool to control the input
        bool _archiveIsOpen = false;
        
        /// <summary>
        /// One panel per hard module category, filled in the same loop as _sideButtons, so any side
        /// button can hide every panel and then show its own.
        /// </summary>
        private List<GameObject> _componentPanels = null;
        private List<Button> _sideButtons = null;
        /// <summary>
        /// Maps each archive entry to its file; the new-ship entry maps to null, which is how
        /// SaveShipToFile tells it apart.
        /// </summary>
        private Dictionary<Button, FileInfo> _shipButtons = null;
        /// <summary>
        /// Entry currently chosen in the archive; null until an entry is clicked, and reset each
        /// time the list is rebuilt.
        /// </summary>
        private Button _selectedShipButton = null;

        /// <summary>
        /// Holds the head of the placed module chain; loading a ship replaces this object as a
        /// whole.
        /// </summary>
        private DesignerShip dship = default;
        
        private HardModuleInstance currentlySelectedInstance;
        

        /// <summary>
        /// Module following the cursor and not linked into the ship; null when nothing is grabbed,
        /// which switches Update between placing and picking.
        /// </summary>
        private HardModuleInstance currentlyGrabedInstance;
        /// <summary>
        /// Temporary nodes parented to the grabbed module: the grabbed one (green) is the side that
        /// gets attached, and the other exists only when the module has both a front and a back
        /// node.
        /// </summary>
        private NodeInstance currentlyGrabedNode;
        private NodeInstance currentlyNotGrabedNode;
        /// <summary>
        /// True when the grabbed node is the module's front node; it picks which node offset puts
        /// the module under the cursor and which side InsertHardModule links.
        /// </summary>
        private bool currentIsFrontNode;

        /// <summary>
        /// Last ship node hit by the cursor ray. nodeSelected says whether it is highlighted and
        /// pending. After a rejection the reference is kept, so the same node is not tested again
        /// until a different node is hit.
        /// </summary>
        private NodeInstance currentlyHitNode;
        private bool nodeSelected;

        /// <summary>
        /// Awake runs before Start, so these collections and the empty ship exist before any
        /// listener or Update uses them.
        /// </summary>
        private void Awake()
        {
            _componentPanels = new List<GameObject>();
            _sideButtons = new List<Button>();
            _shipButtons = new Dictionary<Button, FileInfo>();
            dship = new DesignerShip();
        }

        void Start()
        {
            // The archive starts hidden and _archiveIsOpen stays false, so Update handles camera
            // and placement input.
            ShipArchivePanel.gameObject.SetActive(false);
            
            // Leaving the designer loads scene index 0.
            ExitButton.onClick.AddListener(delegate
            {
                SceneManager.LoadScene(0);
            });
            
            // The two tabs mirror each other: the chosen panel is shown, the other is hidden, and
            // only the active tab's button is disabled.
            ComponentsButton.onClick.AddListener(delegate
            {
                ComponentsPanel.gameObject.SetActive(true);
                ModulesPanel.gameObject.SetActive(false);
                ComponentsButton.interactable = false;
                ModulesButton.interactable = true;
            });
            ModulesButton.onClick.AddListener(delegate
            {
                ComponentsPanel.gameObject.SetActive(false);
                ModulesPanel.gameObject.SetActive(true);
                ComponentsButton.interactable = true;
                ModulesButton.interactable = false;
            });
            // Every path that hides the archive also clears _archiveIsOpen; otherwise Update would
            // keep ignoring input.
            ShipArchiveCancelButton.onClick.AddListener(delegate
            {
                ShipArchivePanel.gameObject.SetActive(false);
                _archiveIsOpen = false;
            });
            // Nothing happens until an entry is selected, and the panel stays open. In load mode
            // there is no new-ship entry, so the lookup always yields a FileInfo.
            ShipArchiveLoadButton.onClick.AddListener(delegate {
                if (_selectedShipButton != null)
                {
                    LoadShipFromFile(_shipButtons[_selectedShipButton]);
                    ShipArchivePanel.gameObject.SetActive(false);
                    _archiveIsOpen = false;
                }
            });
            // SaveShipToFile receives the button itself, because the new-ship entry has no file
            // yet and its name is read from that button's input field.
            ShipArchiveSaveButton.onClick.AddListener(delegate {
                if (_selectedShipButton != null)
                {
                    SaveShipToFile(_selectedShipButton);
                    ShipArchivePanel.gameObject.SetActive(false);
                    _archiveIsOpen = false;
                }
            });
            // Opens the list in load mode, without a new-ship entry.
            ArchiveButton.onClick.AddListener(delegate
            {
                ShipArchivePanel.gameObject.SetActive(true);
                _archiveIsOpen = true;
                ShipArchiveLoadButton.gameObject.SetActive(true);
                ShipArchiveSaveButton.gameObject.SetActive(false);
                PopulateShipView(false);
            });
           
            // Opens the list in save mode, with a new-ship entry at the top.
            SaveButton.onClick.AddListener(delegate
            {
                ShipArchivePanel.gameObject.SetActive(true);
                _archiveIsOpen = true;
                ShipArchiveLoadButton.gameObject.SetActive(false);
                ShipArchiveSaveButton.gameObject.SetActive(true);
                PopulateShipView(true);
            });
            
            // Builds one side button and one panel per category. Side buttons stack 72 units apart
            // starting at y = -158, so the third category (index 2) sits at -158 - 144 = -302.
            int _sideButtonYPosition = 0;
            foreach (var hardModuleCategory in Factory.LoadedHardModules)
            {
                var panel = Instantiate(PrefabComponentPanel, ComponentsPanel);
                var sideButton = Instantiate(PrefabComponentSideButton, ComponentsPanel);
                sideButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-8, -158 - (72 * _sideButtonYPosition));
                sideButton.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = hardModuleCategory.Key;

                // Collected so any side button's listener can re-enable all the others.
                _sideButtons.Add(sideButton.GetComponent<Button>());
                
                // Clicking a category hides every panel, shows this one, and makes only this
                // button non-interactable to mark it as active. The lambda captures this
                // iteration's panel and sideButton.
                sideButton.GetComponent<Button>().onClick.AddListener(delegate
                {
                    foreach (var componentPanel in _componentPanels)
                    {
                        componentPanel.SetActive(false);
                    }
                    panel.SetActive(true);
                    foreach (var button in _sideButtons)
                    {
                        button.interactable = true;
                    }
                    sideButton.GetComponent<Button>().interactable = false;

                });
                
                // Module buttons alternate between a left and a right column, two per row, with
                // rows 135 units apart. Index 3 is odd, so it goes right, in row 3 / 2 = 1 at y =
                // -27 - 135 = -162.
                int _moduleYPosition = 0;
                foreach (var hardModule in hardModuleCategory.Value)
                {
                    GameObject buttonObj;

                    if ((_moduleYPosition % 2) == 0)
                    {
                        buttonObj = Instantiate(PrefabComponentLeftButton, panel.transform);
                        buttonObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(18.5f, -27 - (135 * (_moduleYPosition / 2)));
                    }
                    else
                    {
                        buttonObj = Instantiate(PrefabComponentRightButton, panel.transform);
                        buttonObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(193.55f, -27 - (135 * (_moduleYPosition / 2)));
                    }

                    // Each click spawns a fresh instance of this module. hardModule is declared
                    // per iteration, so each button keeps its own module.
                    buttonObj.GetComponent<Button>().onClick.AddListener(delegate
                    {
                        CreateHardModuleInGameWorld(hardModule.Value);
                    });
                    _moduleYPosition++;
                }
                _componentPanels.Add(panel);
                // Only the first category starts open, with its side button disabled as the active
                // tab; the others stay hidden until their button is clicked.
                if (_sideButtonYPosition != 0)
                {
                    panel.SetActive(false);
                }
                else
                {
                    sideButton.GetComponent<Button>().interactable = false;
                }

                _sideButtonYPosition++;
            }

            // Soft modules get one button each in a single column, 135 units apart starting at y =
            // -135.
            int _yLocationModule = 0;
            foreach (var softModule in Factory.LoadedSoftModules)
            {
                var moduleButton = Instantiate(PrefabModuleButton, ModulesPanel.transform);
                moduleButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(22.5f, -135 - (135 * _yLocationModule));
               _yLocationModule++;
            }
        }



        


        #region ShipSerialization

        /// <summary>
        /// Requests listing of files and adds a button for each saved ship
        /// </summary>
        /// <param name="saveOption">Determines if an entry for saving a new ship is added</param>
        private void PopulateShipView(bool saveOption)
        {
            //destroy currentDisplayedShips
            for (int i = 0; i < ShipArchiveContent.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount stays constant
                // during this loop and every child is visited.
                Destroy(ShipArchiveContent.GetChild(i).gameObject);
            }

            // The old buttons are going away, so their map entries and the selection are dropped.
            _shipButtons.Clear();
            _selectedShipButton = null;

            int YPosition = 0;
            // In save mode the new-ship entry takes the top slot at y = -10, and YPosition = 1
            // shifts the file entries down one row.
            if (saveOption)
            {
                GameObject newShip = Instantiate(NewShipButtonPrefab, ShipArchiveContent);
                newShip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -10);
                Button shipButton = newShip.GetComponent<Button>();
                _shipButtons.Add(shipButton, null);
                // Selecting an entry re-enables all entries and disables only this one, which
                // marks it as the selection.
                shipButton.onClick.AddListener(delegate
                {
                    foreach (var button in _shipButtons)
                    {
                        button.Key.interactable = true;
                    }
                    shipButton.interactable = false;

                    _selectedShipButton = shipButton;
                });
                
                // Focusing the name field also selects the new-ship entry, so typing a name is
                // enough for the save button to target it.
                newShip.transform.Find("InputField (TMP)").GetComponent<TMP_InputField>().onSelect.AddListener(delegate(string a)
                {
                    foreach (var button in _shipButtons)
                    {
                        button.Key.interactable = true;
                    }
                    shipButton.interactable = false;

                    _selectedShipButton = shipButton;
                });
                YPosition = 1;
            }

            

            // Relative path, resolved against the process working directory; if the folder is
            // missing, only the new-ship entry (in save mode) is shown.
            DirectoryInfo playerShipDi = new DirectoryInfo(@"savefiles/ships/");
            if (playerShipDi.Exists)
            {
                // Every file in the folder is listed, whatever its extension; the label drops the
                // extension.
                FileInfo[] fileInfos = playerShipDi.GetFiles();
                for (int i = 0; i < fileInfos.Length; i++)
                {
                    GameObject ship = Instantiate(ShipButtonPrefab, ShipArchiveContent);
                    // Rows are 90 units apart: when the new-ship entry is present, file 0 goes to
                    // -10 - 90 = -100.
                    ship.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -10 - (90 * (i + YPosition)));
                    ship.transform.Find("Text (TMP)").GetComponent<TMP_Text>().text = Path.GetFileNameWithoutExtension(fileInfos[i].Name);
                    Button shipButton = ship.GetComponent<Button>();
                    _shipButtons.Add(shipButton, fileInfos[i]);
                    shipButton.onClick.AddListener(delegate
                    {
                        foreach (var button in _shipButtons)
                        {
                            button.Key.interactable = true;
                        }
                        shipButton.interactable = false;

                        _selectedShipButton = shipButton;
                    });
                }
                // The content height covers all rows, so the scroll view reaches them; three files
                // plus the new-ship entry give 360.
                ShipArchiveContent.sizeDelta = new Vector2(0, 90 * (fileInfos.Length + YPosition));
            }
        }

        private void LoadShipFromFile(FileInfo file)
        {
            // The old ship is destroyed before reading, so a failed load leaves an empty ship
            // rather than the previous one.
            Debug.Log("Loading Ship from file: " + file.FullName);
            ClearCurrentShip();
            
            string fileString = File.ReadAllText(file.FullName);
            // Deserialize instantiates every module and node at the origin and links them; for an
            // unknown category or type it returns null.
            dship = Deserialize(fileString);
            // A null result and an empty file both end in a fresh empty ship.
            if(dship == null || dship.firstHardModule == null)
            {
                Debug.LogWarning("Ship couldn't be loaded probably! An empty ship will be created.");
                dship = new DesignerShip();
                return;
            }

            // All loaded parts sit at the origin, so the chain is laid out by walking backwards
            // from the head's front node. When the head has no front node, the walk starts at its
            // back node, and the first step places the second module.
            if (dship.firstHardModule.frontNode != null)
            {
                ReorderShippartsTowardsBack(dship.firstHardModule.frontNode);
            }
            else
            {
                ReorderShippartsTowardsBack(dship.firstHardModule.backNode);
            }
        }

        private void SaveShipToFile(Button shipButton)
        {
            // A null FileInfo marks the new-ship entry. Its name comes from the input field's
            // text, trimmed and with spaces turned into underscores, so "Long Hauler" becomes
            // savefiles/ships/Long_Hauler.ship.
            string shipName = "";
            
            FileInfo file = _shipButtons[shipButton];
            if (_shipButtons[shipButton] == null)
            {
                shipName = shipButton.transform.Find("InputField (TMP)").Find("Text Area").Find("Text").GetComponent<TMP_Text>().text.Trim().Replace(' ', '_');
                file = new FileInfo($"savefiles/ships/{shipName}.ship");
            }
            // Creates the ships folder when it does not exist yet, so the write below has a target
            // directory.
            file.Directory.Create();

            // Both branches write the same serialized chain and differ only in the log message; an
            // existing file is replaced.
            if (file.Exists)
            {
                Debug.Log($"File '{file.Name}' will be overwritten.");
                File.WriteAllText(file.FullName, Serialize(dship));
            }
            else
            {
                Debug.Log($"File '{file.Name}' will be written.");
                File.WriteAllText(file.FullName, Serialize(dship));
            }
        }

        private void ClearCurrentShip()
        {
            // A grabbed module is not part of the chain, so it and its temporary nodes are
            // destroyed separately first.
            if (currentlyGrabedInstance != null)
            {
                Destroy(currentlyGrabedNode.gameObject);
                if (currentlyNotGrabedNode != null)
                {
                    Destroy(currentlyNotGrabedNode.gameObject);
                }
                Destroy(currentlyGrabedInstance.gameObject);

                currentlyGrabedInstance = null;
                currentlyGrabedNode = null;
                currentlyNotGrabedNode = null;
            }

            // The head is detached before the walk, which leaves dship empty afterwards.
            HardModuleInstance moduleToDelete = dship.firstHardModule;
            if (moduleToDelete == null)
                return;
            dship.firstHardModule = null;
            
            // Walks from front to back. Each module's front node is destroyed with it, and a
            // shared back node is left for the next module, which destroys it as its own front
            // node. Only the last module's trailing back node is destroyed explicitly. Fields stay
            // readable after Destroy because Unity defers destruction to the end of the frame.
            while (true)
            {
                Destroy(moduleToDelete.gameObject);

                if (moduleToDelete.frontNode != null)
                {
                    Destroy(moduleToDelete.frontNode.gameObject);
                    moduleToDelete.frontNode = null;
                }

                if (moduleToDelete.backNode != null)
                {
                    if (moduleToDelete.backNode.backModule != null)
                    {
                        moduleToDelete = moduleToDelete.backNode.backModule;
                    }
                    else
                    {
                        Destroy(moduleToDelete.backNode.gameObject);
                        moduleToDelete.backNode = null;
                        break;
                    }
                }
                else
                    break;
            }
        }
        
        public string Serialize(DesignerShip designerShip)
        {
            // Writes "Category:Type," for each module from the head backwards, following
            // backNode.backModule. Two modules give for example "A:X,B:Y," with a trailing comma,
            // and an empty ship yields an empty string.
            StringBuilder builder = new StringBuilder();

            HardModuleInstance moduleToSerialize = designerShip.firstHardModule;
            if (moduleToSerialize == null)
                return builder.ToString();

            while (true)
            {
                builder.Append(moduleToSerialize.linkedHardModule.ModuleCategorie);
                builder.Append(":");
                builder.Append(moduleToSerialize.linkedHardModule.ModuleType);
                builder.Append(",");
                
                
                // The walk stops at a module that has no back node or has nothing behind it.
                if (moduleToSerialize.backNode != null)
                {
                    if (moduleToSerialize.backNode.backModule != null)
                    {
                        moduleToSerialize = moduleToSerialize.backNode.backModule;
                    }
                    else
                        break;
                }
                else
                    break;
            }
            return builder.ToString();
        }

        public DesignerShip Deserialize(string serializedString)
        {
            // Rebuilds the chain in the order of the text. The trailing comma produces an empty
            // final part, which, like a bare ":", ends parsing and returns what has been built.
            string[] moduleParts = serializedString.Split(',');

            DesignerShip desShip = new DesignerShip();
            
            NodeInstance lastPlacedNode = null;

            foreach (var modulePart in moduleParts)
            {
                if(String.IsNullOrWhiteSpace((modulePart)) || modulePart == ":")
                    return desShip;
                string moduleCategorieString = modulePart.Split(':')[0];
                string moduleTypeString = modulePart.Split(':')[1];

                // For an unknown category or type, the partial ship is put into dship and cleared,
                // which destroys the objects made so far, and null is returned. This replaces
                // dship as a side effect.
                if (!Factory.LoadedHardModules.ContainsKey(moduleCategorieString))
                {
                    Debug.LogWarning("There are no modules loaded in the categorie '" + moduleCategorieString + "'");
                    dship = desShip;
                    ClearCurrentShip();
                    return null;
                }
                if (!Factory.LoadedHardModules[moduleCategorieString].ContainsKey(moduleTypeString))
                {
                    Debug.LogWarning("There are no module loaded with the type '" + moduleTypeString + "' in the categorie " + moduleCategorieString + "'");
                    dship = desShip;
                    ClearCurrentShip();
                    return null;
                }

                // Each instance is linked to the result of Copy(), not to the Factory entry
                // itself.
                var originalHardModule = Factory.LoadedHardModules[moduleCategorieString][moduleTypeString];

                // Modules go on layer 7, which is the layer Update raycasts for when picking
                // modules from the ship.
                GameObject hardModuleGO = Instantiate(PrefabHardModuleGameObject, Vector3.zero, Quaternion.Euler(Vector3.zero));

                hardModuleGO.layer = 7;

                HardModule newHardModule = originalHardModule.Copy();

                hardModuleGO.GetComponent<HardModuleInstance>().linkedHardModule = newHardModule;
                hardModuleGO.GetComponent<MeshFilter>().mesh = newHardModule.Mesh;
                hardModuleGO.GetComponent<MeshRenderer>().materials = newHardModule.Materials;
                hardModuleGO.GetComponent<MeshCollider>().sharedMesh = newHardModule.Mesh;
                hardModuleGO.GetComponent<MeshCollider>().convex = true;

                if (desShip.firstHardModule == null)
                {
                    desShip.firstHardModule = hardModuleGO.GetComponent<HardModuleInstance>();
                }

                // Scaled by 100 on every axis, the same as modules created from the menu.
                hardModuleGO.transform.localScale = new Vector3(100f, 100f, 100f);


                // Every module after the first reuses the previous module's back node as its front
                // node, so neighbours share one node. Only the first module gets its own front
                // node, and only if its type has one.
                if (lastPlacedNode != null)
                {
                    hardModuleGO.GetComponent<HardModuleInstance>().frontNode = lastPlacedNode;
                    lastPlacedNode.backModule = hardModuleGO.GetComponent<HardModuleInstance>();
                }
                else if (!string.IsNullOrEmpty(newHardModule.NodeTypeFront))
                {
                    Vector3 frontNodeLocation = hardModuleGO.transform.position + newHardModule.PositionFrontNode;
                    GameObject frontNode = Instantiate(PrefabNodeGameObject, frontNodeLocation, Quaternion.Euler(Vector3.zero));

                    NodeInstance frontNodeInstance = frontNode.GetComponent<NodeInstance>();
                    frontNodeInstance.backModule = hardModuleGO.GetComponent<HardModuleInstance>();

                    // Layer 6 is the layer Update's placement raycast looks for.
                    frontNodeInstance.gameObject.layer = 6;

                    hardModuleGO.GetComponent<HardModuleInstance>().frontNode = frontNode.GetComponent<NodeInstance>();
                }

                // The new back node becomes lastPlacedNode for the next part. Nothing can be
                // linked behind a module without a back node, so any remaining parts are ignored.
                if (!string.IsNullOrEmpty(newHardModule.NodeTypeBack))
                {
                    Vector3 backNodeLocation = hardModuleGO.transform.position + newHardModule.PositionBackNode;
                    GameObject backNode = Instantiate(PrefabNodeGameObject, backNodeLocation, Quaternion.Euler(Vector3.zero));

                    NodeInstance backNodeInstance = backNode.GetComponent<NodeInstance>();
                    backNodeInstance.frontModule = hardModuleGO.GetComponent<HardModuleInstance>();

                    backNodeInstance.gameObject.layer = 6;

                    hardModuleGO.GetComponent<HardModuleInstance>().backNode = backNode.GetComponent<NodeInstance>();
                    lastPlacedNode = backNodeInstance;
                }
                else
                {
                    return desShip;
                }
            }

            return desShip;
        }
        
        private void CreateHardModuleInGameWorld(HardModule originalHardModule)
        {
            // Any module already being placed is discarded first, so only one module is grabbed at
            // a time.
            if (currentlyGrabedInstance != null)
            {
                Destroy(currentlyGrabedNode.gameObject);
                if (currentlyNotGrabedNode != null)
                {
                    Destroy(currentlyNotGrabedNode.gameObject);
                }
                Destroy(currentlyGrabedInstance.gameObject);

               currentlyGrabedInstance = null;
               currentlyGrabedNode = null;
               currentlyNotGrabedNode = null;
            }
            
            GameObject moduleGo = Instantiate(PrefabHardModuleGameObject, Vector3.zero, Quaternion.Euler(Vector3.zero));
            moduleGo.layer = 7;

            HardModule newHardModule = originalHardModule.Copy();

            moduleGo.GetComponent<HardModuleInstance>().linkedHardModule = newHardModule;
            moduleGo.GetComponent<MeshFilter>().mesh = newHardModule.Mesh;
            moduleGo.GetComponent<MeshRenderer>().materials = newHardModule.Materials;
            moduleGo.GetComponent<MeshCollider>().sharedMesh = newHardModule.Mesh;
            moduleGo.GetComponent<MeshCollider>().convex = true;

            moduleGo.transform.localScale = new Vector3(100f, 100f, 100f);
            // With an empty ship, the new module becomes the head at the origin, with real nodes
            // on layer 6 ready to be attached to, and it is not grabbed.
            if (dship.firstHardModule == null)
            {
                dship.firstHardModule = moduleGo.GetComponent<HardModuleInstance>();

                if (!string.IsNullOrEmpty(newHardModule.NodeTypeFront))
                {
                    Vector3 frontNodeLocation = moduleGo.transform.position + newHardModule.PositionFrontNode;
                    GameObject frontNode = Instantiate(PrefabNodeGameObject, frontNodeLocation, Quaternion.Euler(Vector3.zero));
                    frontNode.GetComponent<NodeInstance>().backModule = moduleGo.GetComponent<HardModuleInstance>();

                    frontNode.layer = 6;

                    moduleGo.GetComponent<HardModuleInstance>().frontNode = frontNode.GetComponent<NodeInstance>();
                }

                if (!string.IsNullOrEmpty(newHardModule.NodeTypeBack))
                {
                    Vector3 backNodeLocation = moduleGo.transform.position + newHardModule.PositionBackNode;
                    GameObject backNode = Instantiate(PrefabNodeGameObject, backNodeLocation, Quaternion.Euler(Vector3.zero));
                    backNode.GetComponent<NodeInstance>().frontModule = moduleGo.GetComponent<HardModuleInstance>();
                    backNode.layer = 6;

                    moduleGo.GetComponent<HardModuleInstance>().backNode = backNode.GetComponent<NodeInstance>();
                }
            }
            else
            {
                // Otherwise the module is grabbed. Its nodes are parented to it so they follow the
                // cursor with it, and they are not put on layer 6 here. The front node becomes the
                // grabbed (green) node; the back node is grabbed only when there is no front node,
                // and otherwise becomes the not-grabbed node.
                currentlyGrabedInstance = moduleGo.GetComponent<HardModuleInstance>();
                if (!string.IsNullOrEmpty(newHardModule.NodeTypeFront))
                {
                    Vector3 frontNodeLocation = moduleGo.transform.position + newHardModule.PositionFrontNode;
                    GameObject frontNode = Instantiate(PrefabNodeGameObject, frontNodeLocation, Quaternion.Euler(Vector3.zero));

                    frontNode.transform.SetParent(moduleGo.transform);

                    frontNode.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.68f);

                    currentlyGrabedNode = frontNode.GetComponent<NodeInstance>();
                    currentIsFrontNode = true;
                }
                if (!string.IsNullOrEmpty(newHardModule.NodeTypeBack))
                {
                    Vector3 backNodeLocation = moduleGo.transform.position + newHardModule.PositionBackNode;
                    GameObject backNode = Instantiate(PrefabNodeGameObject, backNodeLocation, Quaternion.Euler(Vector3.zero));
                    backNode.transform.SetParent(moduleGo.transform);

                    if (currentlyGrabedNode == null)
                    {
                        currentlyGrabedNode = backNode.GetComponent<NodeInstance>();
                        currentIsFrontNode = false;

                        backNode.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.68f);
                    }
                    else
                    {
                        currentlyNotGrabedNode = backNode.GetComponent<NodeInstance>();
                    }
                }
            }
        }
        #endregion
        
        // Update is called once per frame
        private void Update()
        {
            // CAMERA CONTROL

            if (_archiveIsOpen)
                return;

            // Nothing here runs while the archive panel is open. Holding the right mouse button
            // moves the camera holder along world X with horizontal mouse motion and tilts it
            // around its local right axis with vertical motion, both scaled by frame time.
            if (Input.GetKey(KeyCode.Mouse1))
            {
                cameraholder.position += new Vector3(Input.GetAxis("Mouse X") * cameraMoveSpeed * Time.deltaTime, 0, 0);
                cameraholder.Rotate(UnityVector3.right, Input.GetAxis("Mouse Y") * cameraRotateSpeed * Time.deltaTime);
            }

            // The cursor is projected at depths 10 and 1 from the main camera. The near point is
            // the ray origin; the far point gives the ray direction and is where a grabbed module
            // is held.
            UnityVector3 planeDefiningVector = Input.mousePosition;
            planeDefiningVector.z = 10f;
            planeDefiningVector = UnityEngine.Camera.main.ScreenToWorldPoint(planeDefiningVector);

            UnityVector3 rayStartPoint = Input.mousePosition;
            rayStartPoint.z = 1f;
            rayStartPoint = UnityEngine.Camera.main.ScreenToWorldPoint(rayStartPoint);

            Debug.DrawRay(planeDefiningVector, UnityVector3.up, Color.blue);
            Debug.DrawRay(rayStartPoint, UnityVector3.up, Color.green);

            // Placement mode while a module is grabbed, picking mode otherwise.
            if (currentlyGrabedInstance != null)
            {
                // Tab swaps which of the two nodes follows the cursor and will be attached, and
                // recolours them. It is ignored while a ship node is highlighted or when the
                // module has only one node.
                if(Input.GetKeyDown(KeyCode.Tab) && currentlyNotGrabedNode != null && nodeSelected == false)
                {
                    currentIsFrontNode = !currentIsFrontNode;
                    
                    NodeInstance tmpNode = currentlyNotGrabedNode;
                    currentlyNotGrabedNode = currentlyGrabedNode;
                    currentlyGrabedNode = tmpNode;

                    currentlyGrabedNode.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.68f);
                    currentlyNotGrabedNode.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.68f);
                }

                // A left click while placing cancels: the grabbed module and its temporary nodes
                // are destroyed and any highlight is cleared. Attaching happens by hovering over a
                // compatible node, not by clicking.
                if (Input.GetKeyDown(KeyCode.Mouse0))
                {
                    Destroy(currentlyGrabedNode.gameObject);
                    if (currentlyNotGrabedNode != null)
                    {
                        Destroy(currentlyNotGrabedNode.gameObject);
                    }
                    Destroy(currentlyGrabedInstance.gameObject);

                    currentlyGrabedInstance = null;
                    currentlyGrabedNode = null;
                    currentlyNotGrabedNode = null;

                    if(nodeSelected)
                    {
                        currentlyHitNode.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.68f);
                        Debug.Log("Node " + currentlyHitNode.name + " deselected");
                        currentlyHitNode = null;
                        nodeSelected = false;
                    }
                    return;
                }

                // Offsets the module so the grabbed node, not the module's origin, sits on the
                // cursor point. With a front node offset of (0,0,2) and a cursor point of (1,0,5),
                // the module goes to (1,0,3).
                UnityVector3 calculatedPosition;
                if (currentIsFrontNode)
                {
                    calculatedPosition = planeDefiningVector - currentlyGrabedInstance.linkedHardModule.PositionFrontNode;
                }
                else
                {
                    calculatedPosition = planeDefiningVector - currentlyGrabedInstance.linkedHardModule.PositionBackNode;
                }

                // Only objects on layer 6, where ship nodes are placed, are tested, and the ray is
                // 11 units long.
                int layerMask = 1 << 6;

                if (Physics.Raycast(rayStartPoint, (planeDefiningVector - rayStartPoint).normalized, out RaycastHit hit, 11f, layerMask))
                {
                    Debug.DrawRay(rayStartPoint, (planeDefiningVector - rayStartPoint).normalized * 11f, Color.red);

                    var newHitNode = hit.collider.GetComponent<NodeInstance>();
                    // A newly hit node is highlighted red and checked against the grabbed module.
                    // An interior node, with modules on both sides, needs a module with both node
                    // types. A trailing node with only a front module needs a front node type, and
                    // a leading node with only a back module needs a back node type. A match is
                    // inserted at once; otherwise the highlight is dropped.
                    if (newHitNode != currentlyHitNode)
                    {
                        currentlyHitNode = newHitNode;
                        Debug.Log("Node " + currentlyHitNode.name + " selected");
                        nodeSelected = true;
                        currentlyHitNode.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 0f, 0f, 0.68f);

                        if (currentlyHitNode.backModule != null && currentlyHitNode.frontModule != null)
                        {
                            if (currentlyGrabedInstance.linkedHardModule.NodeTypeBack != null && currentlyGrabedInstance.linkedHardModule.NodeTypeFront != null)
                            {
                                InsertHardModule(currentlyHitNode);
                            }
                            else
                            {
                                NodeNotSeleted(calculatedPosition);
                            }
                        }
                        else if (currentlyHitNode.frontModule != null)
                        {
                            if (currentlyGrabedInstance.linkedHardModule.NodeTypeFront != null)
                            {
                                InsertHardModule(currentlyHitNode);
                            }
                            else
                            {
                                NodeNotSeleted(calculatedPosition);
                            }
                        }
                        else if (currentlyHitNode.backModule != null)
                        {
                            if (currentlyGrabedInstance.linkedHardModule.NodeTypeBack != null)
                            {
                                InsertHardModule(currentlyHitNode);
                            }
                            else
                            {
                                NodeNotSeleted(calculatedPosition);
                            }
                        }
                    }
                    else if (!nodeSelected)
                    {
                        // Hovering again over a node that was already rejected keeps the module
                        // following the cursor.
                        currentlyGrabedInstance.transform.position = calculatedPosition;
                    }
                }
                else
                {
                    Debug.DrawRay(rayStartPoint, (planeDefiningVector - rayStartPoint).normalized * 11f, Color.yellow);
                    // Leaving all nodes clears any pending highlight and forgets the hit node.
                    if (nodeSelected)
                    {
                        currentlyHitNode.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.68f);
                        Debug.Log("Node " + currentlyHitNode.name + " deselected");
                        currentlyHitNode = null;
                        nodeSelected = false;
                    }
                    currentlyGrabedInstance.transform.position = calculatedPosition;
                }

            }
            else
            {
                // In picking mode the ray tests layer 7, where placed modules are; a left click on
                // one lifts it out of the ship.
                int layerMask = 1 << 7;

                if (Physics.Raycast(rayStartPoint, planeDefiningVector-rayStartPoint, out RaycastHit hit, 11f, layerMask))
                {
                    HardModuleInstance selectedModule = hit.collider.GetComponent<HardModuleInstance>();
                    if (Input.GetKeyDown(KeyCode.Mouse0))
                    {
                        GrabHardModuleFromShip(selectedModule);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects the hit node: the module stays under the cursor and the node is whitened.
        /// currentlyHitNode stays set, so Update does not test the same node again while it is
        /// still the last one hit.
        /// </summary>
        private void NodeNotSeleted(UnityVector3 vec)
        {
            nodeSelected = false;
            currentlyGrabedInstance.transform.position = vec;

            currentlyHitNode.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.68f);
        }

        private void InsertHardModule(NodeInstance insertAtNode)
        {
            // Links the grabbed module into the chain at insertAtNode. When grabbed by its front
            // node, the module goes behind the node; when grabbed by its back node, it goes in
            // front. The head moves to the grabbed module when insertAtNode is the front node of
            // the current head.
            if (currentIsFrontNode)
            {
                if (insertAtNode.backModule == dship.firstHardModule)
                {
                    dship.firstHardModule = currentlyGrabedInstance;
                }

                // Only when the grabbed module has a second node is a new node created at the same
                // spot. It joins the grabbed module's back to the module that used to be behind
                // insertAtNode, so the chain stays connected.
                if (currentlyNotGrabedNode != null)
                {
                    var newNodeGO = Instantiate(PrefabNodeGameObject, insertAtNode.transform.position, Quaternion.Euler(Vector3.zero));
                    newNodeGO.layer = 6;
                    var newNode = newNodeGO.GetComponent<NodeInstance>();

                    if (insertAtNode.backModule != null)
                    {
                        // make note on the new node
                        newNode.backModule = insertAtNode.backModule;
                        newNode.backModule.frontNode = newNode;
                    }
                    else
                    {
                        newNode.backModule = null;
                    }
                    newNode.frontModule = currentlyGrabedInstance;
                    currentlyGrabedInstance.backNode = newNode;
                }

                insertAtNode.backModule = currentlyGrabedInstance;
                currentlyGrabedInstance.frontNode = insertAtNode;

            }
            else
            {
                //if grabed module is the first module in ship
                //switch it
                if (insertAtNode.backModule == dship.firstHardModule)
                {
                    dship.firstHardModule = currentlyGrabedInstance;
                }

                // Mirror of the front case: the new node joins the grabbed module's front to the
                // module that used to be in front of insertAtNode.
                if (currentlyNotGrabedNode != null)
                {
                    var newNodeGO = Instantiate(PrefabNodeGameObject, insertAtNode.transform.position, Quaternion.Euler(Vector3.zero));
                    newNodeGO.layer = 6;
                    var newNode = newNodeGO.GetComponent<NodeInstance>();

                    if (insertAtNode.frontModule != null)
                    {
                        // make note on the new node
                        newNode.frontModule = insertAtNode.frontModule;
                        
                        newNode.frontModule.backNode = newNode;
                    }
                    else
                    {
                        newNode.frontModule = null;
                    }
                    newNode.backModule = currentlyGrabedInstance;
                    currentlyGrabedInstance.frontNode = newNode;
                }

                insertAtNode.frontModule = currentlyGrabedInstance;
                currentlyGrabedInstance.backNode = insertAtNode;

            }
            // Positions are recomputed from insertAtNode in both directions, so the modules beyond
            // the insertion shift to make room. The temporary nodes are then destroyed, because
            // insertAtNode and the new node now serve as the module's real nodes.
            ReorderShipparts(insertAtNode);

            Destroy(currentlyGrabedNode.gameObject);
            if (currentlyNotGrabedNode != null)
            {
                Destroy(currentlyNotGrabedNode.gameObject);
            }

            currentlyGrabedInstance = null;
            currentlyGrabedNode = null;
            currentlyNotGrabedNode = null;

            currentlyHitNode.gameObject.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0.68f);
            Debug.Log("Node " + currentlyHitNode.name + " deselected");
            currentlyHitNode = null;
            nodeSelected = false;
        }

        private void GrabHardModuleFromShip(HardModuleInstance selectedModule)
        {
            // Lifts a placed module out of the chain and makes it the grabbed module. If it is the
            // head, the head passes to the module behind it. A head with nothing behind it is the
            // whole ship, so it and its nodes are destroyed instead, nothing is grabbed, and the
            // ship becomes empty.
            if (selectedModule == dship.firstHardModule)
            {
                //reconnect the nodes by linking directly
                //because the two backNode and frontNode of the module to grab
                //will be deleted by the script but the modules are still connected
                if (selectedModule.backNode != null && selectedModule.backNode.backModule != null)
                {
                    dship.firstHardModule = selectedModule.backNode.backModule;
                }
                else
                {
                    dship.firstHardModule = null;
                    Destroy(selectedModule.gameObject);
                    if (selectedModule.backNode != null)
                    {
                        Destroy(selectedModule.backNode.gameObject);
                    }
                    if (selectedModule.frontNode != null)
                    {
                        Destroy(selectedModule.frontNode.gameObject);
                    }
                    return;
                }
            }

            // With a front node, the module's old front node stays in the ship and is linked
            // straight to the module behind, and the old back node is destroyed. New temporary
            // nodes parented to the module are made for dragging, and the front one is grabbed.
            currentlyGrabedInstance = selectedModule;
            if (selectedModule.frontNode != null)
            {
                //create node that is grabed by mouse
                var frontnode = Instantiate(PrefabNodeGameObject, currentlyGrabedInstance.transform.position + currentlyGrabedInstance.linkedHardModule.PositionFrontNode, Quaternion.Euler(Vector3.zero)).GetComponent<NodeInstance>();
                //set node to be child
                frontnode.transform.SetParent(currentlyGrabedInstance.transform);
                //color it
                frontnode.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.68f);

                currentlyGrabedNode = frontnode;
                currentIsFrontNode = true;

                //do the same with the other node if existing
                if (selectedModule.backNode != null)
                {
                    var backNode = Instantiate(PrefabNodeGameObject, currentlyGrabedInstance.transform.position + currentlyGrabedInstance.linkedHardModule.PositionBackNode, Quaternion.Euler(Vector3.zero)).GetComponent<NodeInstance>();
                    backNode.transform.SetParent(currentlyGrabedInstance.transform);
                    currentlyNotGrabedNode = backNode;

                    //reconnect the nodes by linking directly
                    //because the two backNode and frontNode of the module to grab
                    //will be deleted by the script but the modules are still connected
                    if (selectedModule.backNode.backModule != null)
                    {
                        selectedModule.frontNode.backModule = selectedModule.backNode.backModule;
                        selectedModule.backNode.backModule.frontNode = selectedModule.frontNode;
                    }
                    else
                    {
                        selectedModule.frontNode.backModule = null;
                    }

                    Destroy(selectedModule.backNode.gameObject);
                }
                else
                {
                    selectedModule.frontNode.backModule = null;
                }

                // Starting from the kept front node, the modules behind are pulled forward to
                // close the gap.
                ReorderShipparts(selectedModule.frontNode);
            }
            else
            {
                // Only the head can lack a front node, and by this point it has a module behind
                // it. Its back node stays in the ship as the new front end, with its forward link
                // cleared.
                selectedModule.backNode.frontModule = null;

                var backnode = Instantiate(PrefabNodeGameObject, currentlyGrabedInstance.transform.position + currentlyGrabedInstance.linkedHardModule.PositionBackNode, Quaternion.Euler(Vector3.zero)).GetComponent<NodeInstance>();
                backnode.transform.SetParent(currentlyGrabedInstance.transform);

                backnode.GetComponent<MeshRenderer>().material.color = new Color(0f, 1f, 0f, 0.68f);

                currentlyGrabedNode = backnode;
                currentIsFrontNode = false;

                // Re-laying out from the kept back node leaves the rest in place, because that
                // node has not moved.
                ReorderShipparts(selectedModule.backNode);
            }

            
            // Clearing both references detaches the grabbed module; its former ship-side nodes now
            // belong to other modules or were destroyed.
            selectedModule.frontNode = null;
            selectedModule.backNode = null;
        }

        /// <summary>
        /// remove a hard module if there is no connecting module which originaly belonged to it
        /// </summary>
        private void RemoveHardModuleByNode(NodeInstance currentNode)
        {
            if (currentIsFrontNode)
            {
                currentNode.backModule = null;

                if (currentlyGrabedInstance.backNode != null)
                {
                    if (currentlyGrabedInstance.backNode.backModule != null)
                    {
                        currentlyGrabedInstance.backNode.backModule.frontNode = currentNode;
                        currentNode.backModule = currentlyGrabedInstance.backNode.backModule;
                    }
                    Destroy(currentlyGrabedInstance.backNode);
                }
            }
            else
            {
                currentNode.frontModule = null;

                if (currentlyGrabedInstance.frontNode != null)
                {
                    if (currentlyGrabedInstance.frontNode.frontModule != null)
                    {
                        currentlyGrabedInstance.frontNode.frontModule.backNode = currentNode;
                        currentNode.frontModule = currentlyGrabedInstance.frontNode.frontModule;
                    }
                    Destroy(currentlyGrabedInstance.frontNode);
                }
            }

            currentlyGrabedInstance.frontNode = null;
            currentlyGrabedInstance.backNode = null;

            ReorderShipparts(currentNode);
        }

        private void ReorderShipparts(NodeInstance nodeToBeginWith)
        {
            // Works towards the back first, then towards the front; both passes start at the given
            // node and leave that node where it is.
            ReorderShippartsTowardsBack(nodeToBeginWith);
            ReorderShippartsTowardsFront(nodeToBeginWith);
        }

        /// <summary>
        /// reorder hard modules so that the new location is displayed correctly
        /// </summary>
        private void ReorderShippartsTowardsBack(NodeInstance currentNode)
        {
            // Places each module behind so that its front node offset lands on the current node,
            // moves its back node to match, and recurses. With the node at (0,0,0), a front offset
            // of (0,0,1) and a back offset of (0,0,-1), the module goes to (0,0,-1) and its back
            // node to (0,0,-2). Stops at a null node or a node with nothing behind it.
            if (currentNode == null)
                return;
            if (currentNode.backModule != null)
            {
                UnityVector3 newPosition = currentNode.transform.position - currentNode.backModule.linkedHardModule.PositionFrontNode;
                currentNode.backModule.transform.position = newPosition;

                if (currentNode.backModule.backNode != null)
                {
                    currentNode.backModule.backNode.transform.position = newPosition + currentNode.backModule.linkedHardModule.PositionBackNode;
                    ReorderShippartsTowardsBack(currentNode.backModule.backNode);
                }
            }
        }

        private void ReorderShippartsTowardsFront(NodeInstance currentNode)
        {
            // Mirror of the backward pass: each module in front is placed so its back node offset
            // lands on the current node. A node at (0,0,0) and a back offset of (0,0,-1) put the
            // module at (0,0,1).
            if (currentNode == null)
                return;
            if (currentNode.frontModule != null)
            {
                UnityVector3 newPosition = currentNode.transform.position - currentNode.frontModule.linkedHardModule.PositionBackNode;
                currentNode.frontModule.transform.position = newPosition;

                if (currentNode.frontModule.frontNode != null)
                {
                    currentNode.frontModule.frontNode.transform.position = newPosition + currentNode.frontModule.linkedHardModule.PositionFrontNode;
                    ReorderShippartsTowardsFront(currentNode.frontModule.frontNode);
                }
            }
        }
    }
}

/*
 * Builds static registries of module templates from JSON arrays. LoadHardModules groups HardModule
 * objects by category and then by type, and LoadSoftModules keys SoftModule objects by type. The
 * dictionaries are static and are never cleared, so loading again keeps the earlier entries and
 * warns about each repeated type.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class Factory
    {
        /// <summary>
        /// Outer key is the category, inner key is the module type.
        /// </summary>
        private static Dictionary<string, Dictionary<string, HardModule>> _loadedHardModules = new Dictionary<string, Dictionary<string, HardModule>>();
        public static Dictionary<string, Dictionary<string, HardModule>> LoadedHardModules { get => _loadedHardModules; private set => _loadedHardModules = value; }

        private static Dictionary<string, SoftModule> _loadedSoftModules = new Dictionary<string, SoftModule>();
        public static Dictionary<string, SoftModule> LoadedSoftModules { get => _loadedSoftModules; private set => _loadedSoftModules = value; }

        /// <summary>
        /// Load all hard modules and create a object for each
        /// </summary>
        public static void LoadHardModules(string jsonPath)
        {
            // The file must hold a top-level JSON array; a missing file or invalid JSON throws
            // here because nothing catches it.
            JArray myJson = JArray.Parse(File.ReadAllText(jsonPath));

            for (int iModule = 0; iModule < myJson.Count; iModule++)
            {
                JToken Module = myJson[iModule];
                string categorie = Module["Categorie"].ToString();
                string type = Module["Type"].ToString();

                // Duplicates are checked per category, so the same type may exist in two
                // categories. A new category is added before the module is validated, so a
                // category can stay empty if its module is later rejected.
                if (LoadedHardModules.ContainsKey(categorie))
                    if (LoadedHardModules[categorie].ContainsKey(type))
                    {
                        Debug.LogWarning("Multiple content: An hard module with the name '" + type + "' allready exists!");
                        continue;
                    }
                    else { }
                else
                    LoadedHardModules.Add(categorie, new Dictionary<string, HardModule>());


                HardModule hardModule = new HardModule();

                hardModule.ModuleType = type;
                hardModule.ModuleCategorie = categorie;
                // Resources.Load returns null for a path it cannot find, leaving Mesh or a
                // material null.
                hardModule.Mesh = Resources.Load<Mesh>(Module["MeshPath"].ToString());
                JArray Materials = (JArray)Module["Materials"];
                hardModule.Materials = new Material[Materials.Count];
                for (int iMaterials = 0; iMaterials < Materials.Count; iMaterials++)
                    hardModule.Materials[iMaterials] = Resources.Load<Material>(Materials[iMaterials].ToString());

                // The position is read only when FrontNode is present, and it must then exist in
                // the JSON. Without the node the position stays Vector3.zero.
                if (Module["FrontNode"] != null)
                {
                    hardModule.PositionFrontNode = new Vector3(
                    Module["PositionFrontNode"]["x"].ToObject<float>(),
                    Module["PositionFrontNode"]["y"].ToObject<float>(),
                    Module["PositionFrontNode"]["z"].ToObject<float>());
                    hardModule.NodeTypeFront = Module["FrontNode"].ToString();
                }
                else
                    hardModule.NodeTypeFront = null;

                if (Module["BackNode"] != null)
                {
                    hardModule.NodeTypeBack = Module["BackNode"].ToString();
                    hardModule.PositionBackNode = new Vector3(
                    Module["PositionBackNode"]["x"].ToObject<float>(),
                    Module["PositionBackNode"]["y"].ToObject<float>(),
                    Module["PositionBackNode"]["z"].ToObject<float>());
                }
                else
                    hardModule.NodeTypeBack = null;

                // A module with no nodes is warned about and skipped. Otherwise it gets an empty
                // grid sized SoftGrid x by y; for example {x:3, y:2} gives a 3×2 array of nulls.
                if (hardModule.NodeTypeFront == null && hardModule.NodeTypeBack == null)
                    Debug.LogWarning("Missing Node: The hard module with the name '" + type + "' doesn't have any connection nodes defined. There must at least be one!");
                else
                {
                    hardModule.SoftModules = new SoftModule[Module["SoftGrid"]["x"].ToObject<int>(), Module["SoftGrid"]["y"].ToObject<int>()];
                    LoadedHardModules[categorie].Add(hardModule.ModuleType, hardModule);
                }
            }
            Debug.Log(LoadedHardModules);
        }

        /// <summary>
        /// Load all soft modules and create a object for each
        /// </summary>
        public static void LoadSoftModules(string jsonPath)
        {
            JArray myJson = JArray.Parse(File.ReadAllText(jsonPath));

            for (int iModule = 0; iModule < myJson.Count; iModule++)
            {
                JToken Module = myJson[iModule];
                string type = Module["Type"].ToString();

                // A repeated Type is skipped with a warning, so the first entry loaded is kept.
                if (LoadedSoftModules.ContainsKey(type))
                    Debug.LogWarning("Multiple content: An hard module with the name '" + type + "' allready exists!");
                else
                {
                    SoftModule softModule = new SoftModule();
                    
                    softModule.Type = type;
                    softModule.IconPath = Module["IconPath"].ToString();
                    softModule.XDimension = Module["Dimensions"]["x"].ToObject<int>();
                    softModule.YDimension = Module["Dimensions"]["y"].ToObject<int>();

                    LoadedSoftModules.Add(softModule.Type, softModule);
                }
            }
            Debug.Log(LoadedHardModules);
        }

    }
}

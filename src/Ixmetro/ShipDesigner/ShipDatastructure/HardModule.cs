/*
 * Describes a hard module template as Factory loads it: type, category, mesh, materials, optional
 * front and back node types and positions, and a grid for soft modules. The constructor and most
 * setters are internal, so only this assembly creates and fills instances. Copy makes a new
 * instance from a loaded template.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class HardModule
    {
        private SoftModule[,] _softModules;

        private string _moduleType;
        private string _moduleCategorie;

        private Mesh _mesh;
        private Material[] _materials;

        private string _nodeTypeFront;
        private string _nodeTypeBack;

        private Vector3 _positionFrontNode;
        private Vector3 _positionBackNode;

        public SoftModule[,] SoftModules { get => _softModules; set => _softModules = value; }
        public string ModuleType { get => _moduleType; internal set => _moduleType = value; }
        public string ModuleCategorie { get => _moduleCategorie; internal set => _moduleCategorie = value; }
        public Mesh Mesh { get => _mesh; internal set => _mesh = value; }
        public Material[] Materials { get => _materials; set => _materials = value; }
        public string NodeTypeFront { get => _nodeTypeFront; internal set => _nodeTypeFront = value; }
        public string NodeTypeBack { get => _nodeTypeBack; internal set => _nodeTypeBack = value; }
        public Vector3 PositionFrontNode { get => _positionFrontNode; internal set => _positionFrontNode = value; }
        public Vector3 PositionBackNode { get => _positionBackNode; internal set => _positionBackNode = value; }

        /// <summary>
        /// Internal so that code outside the assembly cannot create one directly.
        /// </summary>
        internal HardModule() { }
        public HardModule Copy()
        {
            HardModule copy = new HardModule();

            copy._moduleType = this._moduleType;
            copy._moduleCategorie = this._moduleCategorie;
            // The copy gets a new grid of the same size but empty; soft modules are not carried
            // over. Factory only registers modules that have a grid.
            copy._softModules = new SoftModule[this._softModules.GetLength(0), this._softModules.GetLength(1)];
            copy._mesh = this._mesh;
            // The materials array is shared, not duplicated, so changing an element affects both
            // the template and the copy.
            copy._materials = this._materials;
            copy._nodeTypeFront = this._nodeTypeFront;
            copy._nodeTypeBack = this._nodeTypeBack;
            copy._positionFrontNode = this._positionFrontNode;
            copy._positionBackNode = this._positionBackNode;

            return copy;
        }
    }
}

/*
 * Describes a soft module type loaded by Factory: its type name, icon path, and x and y
 * dimensions. The setters are internal, so only this assembly can fill them.
 */
using UnityEngine;

namespace Ixmetro.ShipDesigner.ShipDatastructure
{
    public class SoftModule
    {
        private string _type;
        private string _iconPath;

        private int _xDimension;
        private int _yDimension;

        public int YDimension { get => _yDimension; internal set => _yDimension = value; }
        public int XDimension { get => _xDimension; internal set => _xDimension = value; }
        public string IconPath { get => _iconPath; internal set => _iconPath = value; }
        public string Type { get => _type; internal set => _type = value; }
    }
}

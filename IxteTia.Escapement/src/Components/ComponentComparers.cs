/*
 * Two comparers for sorting components. DepthComparer orders them by ascending Depth.
 * TextureComparer orders graphics by the hash code of their texture, so components sharing a
 * texture end up next to each other. Each comparer exposes one shared instance, created on first
 * access.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement.Components
{
    public class DepthComparer : IComparer<Component>
    {
        private static DepthComparer instance;
        public static DepthComparer Instance
        {
            get { if (instance == null) instance = new DepthComparer(); return instance; }
        }

        public int Compare(Component a, Component b)
        {
            return a.Depth.CompareTo(b.Depth);
        }
    }
    public class TextureComparer : IComparer<Component>
    {
        private static TextureComparer instance;
        public static TextureComparer Instance
        {
            get { if (instance == null) instance = new TextureComparer(); return instance; }
        }
        public int Compare(Component a, Component b)
        {

            var x = a as Graphic;
            var y = b as Graphic;

            // Any pair in which either side is not a Graphic compares as equal.
            if (x == null || y == null)
                return 0;

            return x.Texture.GetHashCode().CompareTo(y.Texture.GetHashCode());
        }
    }
}

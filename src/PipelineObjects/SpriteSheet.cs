using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PipelineObjects
{
    /// <summary> Named rectangles of one texture, in the order of their names. </summary>
    public class SpriteSheet
    {
        public Texture2D Texture;
        public string[] orderedNames;
        public List<Rectangle> rectangles;

        public Rectangle SourceRectangle(int index)
        {
            return rectangles[index];
        }

        public Rectangle SourceRectangle(string name)
        {
            return rectangles[Array.IndexOf(orderedNames, name)];
        }
    }
}

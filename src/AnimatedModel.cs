/*
 * Extends the base model so that each bone's transform combines the animation player's pose with
 * any extra animators, accumulated from the bone up to the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace solitaire
{
    class AnimatedModel : GameModel
    {
        List<IAnimator> animators = new List<IAnimator>();

        public AnimatedModel(Model model, AnimationPlayer animator)
            : base(model, animator)
        {
        }

        protected override Matrix getBoneTransform(ModelBone b)
        {
            Matrix result = Matrix.Identity;
            while (b != null)
            {
                // At each level the player's transform for this bone index comes first, then each
                // added animator in insertion order; with none added, only the player's pose
                // applies.
                result *= (animator as SimpleAnimationPlayer).CurrentTransform(b.Index);
                foreach (IAnimator a in animators)
                {
                    result *= a.GetTransform(b);
                }
                b = b.Parent;
            }
            return result;
        }

        public void AddAnimator(IAnimator animator)
        {
            this.animators.Add(animator);
        }
    }
}

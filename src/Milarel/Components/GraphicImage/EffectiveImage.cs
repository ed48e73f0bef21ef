/*
 * Extends the UI Image so one component can draw with its normal material, a grayscale shader or
 * an additive shader. Build combines the chosen filter, the stored base colour and an overwrite
 * colour, and sets the material and the colour Image actually draws. Every setter and OnEnable
 * call Build, so the drawn state follows each change. The two shader materials are static and
 * created on first use, so every instance shares them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.Components.GraphicImage
{
    public class EffectiveImage : Image
    {
        public enum FilterTypes
        {
            Default,
            Grayscale,
            Additive
        }
        
        /// <summary>
        /// Serialized, so the Inspector value is what the first OnEnable builds with.
        /// </summary>
        [SerializeField] private FilterTypes filterType = FilterTypes.Default;
        [SerializeField] private Material defaultImageMaterial;
        [SerializeField] private Color overwriteColor = Color.white;
        /// <summary>
        /// The colour callers assign through color; the drawn colour may be a tinted form of it, so
        /// this field keeps the untinted source.
        /// </summary>
        [SerializeField] private Color defaultImageColor = Color.white;
        /// <summary>
        /// Shared by all instances and created lazily on first access, so a filter that is never
        /// used never loads its shader.
        /// </summary>
        private static Material grayscaleMaterial;
        private static Material additiveMaterial;
        
        private static Material GrayscaleMaterial
        {
            get
            {
                if (grayscaleMaterial == null)
                {
                    grayscaleMaterial = new Material(Shader.Find("Milarel/UI-Grayscale"));
                }

                return grayscaleMaterial;
            }
        }

        private static Material AdditiveMaterial
        {
            get
            {
                if (additiveMaterial == null)
                {
                    additiveMaterial = new Material(Shader.Find("Milarel/UI-Additive"));
                }

                return additiveMaterial;
            }
        }

        public FilterTypes FilterType
        {
            get => filterType;
            set
            {
                filterType = value;
                Build();
            }
        }

        /// <summary>
        /// Writes go to defaultImageColor and are rebuilt, while reads return the drawn colour;
        /// with a filter on, the value read back can differ from the one set.
        /// </summary>
        public override Color color
        {
            get => base.color;
            set
            {
                defaultImageColor = value;
                Build();
            }
        }

        public Color OverwriteColor
        {
            get => overwriteColor;
            set
            {
                overwriteColor = value;
                Build();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Build();
        }

        private void Build()
        {
            switch (filterType)
            {
                case FilterTypes.Default:
                    material = defaultImageMaterial ?? defaultMaterial;
                    base.color = defaultImageColor;
                    break;
                case FilterTypes.Grayscale:
                    material = GrayscaleMaterial;
                    // Grayscale uses the base red for every channel: overwrite white and base
                    // (0.8, 0.2, 0.5, 0.7) draw (0.8, 0.8, 0.8, 0.7).
                    base.color = new Color(overwriteColor.r * defaultImageColor.r, overwriteColor.g * defaultImageColor.r,
                        overwriteColor.b * defaultImageColor.r, defaultImageColor.a);
                    break;
                case FilterTypes.Additive:
                    material = AdditiveMaterial;
                    // Additive multiplies channel by channel: overwrite (1, 0.5, 0.5) and base
                    // (0.8, 0.6, 0.4, 0.7) draw (0.8, 0.3, 0.2, 0.7); alpha always comes from the
                    // base.
                    base.color = new Color(overwriteColor.r * defaultImageColor.r, overwriteColor.g * defaultImageColor.g,
                        overwriteColor.b * defaultImageColor.b, defaultImageColor.a);
                    break;
            }
        }

        private void Dispose()
        {
        }

        protected override void OnDestroy()
        {
            Dispose();
            base.OnDestroy();
        }
    }
}

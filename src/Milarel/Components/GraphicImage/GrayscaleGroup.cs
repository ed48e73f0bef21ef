/*
 * Turns a set of UI graphics grey and back again. EffectiveImage members are greyed by switching
 * their filter and overwrite colour, while other Graphic members have their colour recomputed.
 * EnableGrayscale first copies each member's filter, overwrite colour or colour into backup lists
 * that are matched by index to the member lists, then greys them; DisableGrayscale writes those
 * backups back. The backup lists exist only after the first EnableGrayscale, and Add and Remove
 * update them only while grayscale is on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.Components.GraphicImage
{
    public class GrayscaleGroup : MonoBehaviour
    {
        [SerializeField] private List<EffectiveImage> effectiveImagesOnHierarchy;
        [SerializeField] private List<Graphic> graphicsOnHierarchy;
        
        /// <summary>
        /// Backups parallel to effectiveImagesOnHierarchy, with graphicsColors parallel to
        /// graphicsOnHierarchy; they are meaningful only while IsGrayscale is true.
        /// </summary>
        private List<EffectiveImage.FilterTypes> effectTypes;
        private List<Color> overwriteColors;
        private List<Color> graphicsColors;
        [SerializeField] private Color grayscaleOverwriteColor = Color.white;
        public bool IsGrayscale { get; private set; }

        public Color GrayscaleOverwriteColor
        {
            get => grayscaleOverwriteColor;
            set
            {
                grayscaleOverwriteColor = value;
                // Setting this while grey re-greys at once from the backed up colours, so repeated
                // changes do not compound.
                if (IsGrayscale)
                {
                    Grayscale();
                }
            }
        }

        public void Add(Graphic graphic)
        {
            // Only an exact EffectiveImage goes to the image list; a subclass of it is handled as
            // a plain Graphic.
            if (graphic.GetType() == typeof(EffectiveImage))
            {
                Add((EffectiveImage)graphic);
                return;
            }

            if (null == graphicsOnHierarchy)
            {
                graphicsOnHierarchy = new List<Graphic>();
            }

            // A graphic already listed is ignored, so it never gets a second backup entry.
            if (!graphicsOnHierarchy.Contains(graphic))
            {
                graphicsOnHierarchy.Add(graphic);
                // While grayscale is on, its backup is taken too, so the backups stay matched by
                // index.
                if (IsGrayscale)
                {
                    graphicsColors.Add(graphic.color);
                }
            }
        }

        public void Add(EffectiveImage image)
        {
            if (null == effectiveImagesOnHierarchy)
            {
                effectiveImagesOnHierarchy = new List<EffectiveImage>();
            }

            if (!effectiveImagesOnHierarchy.Contains(image))
            {
                effectiveImagesOnHierarchy.Add(image);
                // An image added while grey has its current filter and overwrite colour backed up,
                // but it is not switched to grayscale until Grayscale runs again, such as when
                // GrayscaleOverwriteColor is set.
                if (IsGrayscale)
                {
                    effectTypes.Add(image.FilterType);
                    overwriteColors.Add(image.OverwriteColor);
                }
            }
        }

        public void Remove(Graphic graphic)
        {
            if (graphic.GetType() == typeof(EffectiveImage))
            {
                Remove((EffectiveImage)graphic);
                return;
            }

            if (null != graphicsOnHierarchy && graphicsOnHierarchy.Contains(graphic))
            {
                // The backup index is read before the graphic leaves the list, since removing it
                // shifts later entries down by one. A removed graphic keeps its present colour.
                if (IsGrayscale)
                {
                    graphicsColors.RemoveAt(graphicsOnHierarchy.IndexOf(graphic));
                }
                graphicsOnHierarchy.Remove(graphic);
            }
        }

        public void Remove(EffectiveImage image)
        {
            if (null != effectiveImagesOnHierarchy && effectiveImagesOnHierarchy.Contains(image))
            {
                if (IsGrayscale)
                {
                    // Both RemoveAt calls get the same index because effectiveImagesOnHierarchy is
                    // unchanged until the line after.
                    effectTypes.RemoveAt(effectiveImagesOnHierarchy.IndexOf(image));
                    overwriteColors.RemoveAt(effectiveImagesOnHierarchy.IndexOf(image));
                }
                effectiveImagesOnHierarchy.Remove(image);
            }
        }

        public void Clear()
        {
            if (null != effectiveImagesOnHierarchy)
            {
                effectiveImagesOnHierarchy.Clear();
            }

            if (null != graphicsOnHierarchy)
            {
                graphicsOnHierarchy.Clear();
            }
        }

        public void EnableGrayscale()
        {
            // Returning when already grey keeps the backups from being overwritten with grey
            // values.
            if (IsGrayscale)
            {
                return;
            }

            // Backups must come first, because Grayscale reads graphicsColors to build each grey
            // colour.
            BackupColors();
            Grayscale();

            IsGrayscale = true;
        }

        private void Grayscale()
        {
            if (null != effectiveImagesOnHierarchy)
            {
                effectiveImagesOnHierarchy.ForEach(effectiveImage =>
                {
                    // Each setter rebuilds the image, so each image is built twice here.
                    effectiveImage.FilterType = EffectiveImage.FilterTypes.Grayscale;
                    effectiveImage.OverwriteColor = grayscaleOverwriteColor;
                });
            }

            if (null != graphicsOnHierarchy)
            {
                graphicsOnHierarchy.ForEach(g =>
                {
                    // Red drives every channel here, matching EffectiveImage's grayscale formula. The
                    // backed up colour is tinted, so reapplying does not tint a tinted colour again.
                    var backupColor = graphicsColors[graphicsOnHierarchy.IndexOf(g)];
                    // Alpha comes from the graphic's current colour, not the backup: backup (0.6,
                    // 0.2, 0.9) with a white overwrite gives (0.6, 0.6, 0.6).
                    g.color = new Color(
                        grayscaleOverwriteColor.r * backupColor.r,
                        grayscaleOverwriteColor.g * backupColor.r,
                        grayscaleOverwriteColor.b * backupColor.r,
                        g.color.a);
                });
            }
        }

        public void DisableGrayscale()
        {
            if (!IsGrayscale)
            {
                return;
            }

            if (null != effectiveImagesOnHierarchy)
            {
                // Backups are matched by index; Add and Remove keep them matched between enable and
                // disable.
                for (var i = 0; i < effectiveImagesOnHierarchy.Count; i++)
                {
                    // Restoring the filter type rebuilds the image with its old material before
                    // its old overwrite colour is set.
                    effectiveImagesOnHierarchy[i].FilterType = effectTypes[i];
                    effectiveImagesOnHierarchy[i].OverwriteColor = overwriteColors[i];
                }
            }

            if (null != graphicsOnHierarchy)
            {
                for (var i = 0; i < graphicsOnHierarchy.Count; i++)
                {
                    graphicsOnHierarchy[i].color = graphicsColors[i];
                }
            }

            IsGrayscale = false;
        }

        /// <summary>
        /// Clears and refills all three lists, so an enable after a disable captures the members'
        /// state at that moment rather than earlier values.
        /// </summary>
        private void BackupColors()
        {
            if (null == overwriteColors)
            {
                overwriteColors = new List<Color>();
            }

            overwriteColors.Clear();

            if (null == effectTypes)
            {
                effectTypes = new List<EffectiveImage.FilterTypes>();
            }

            effectTypes.Clear();

            effectiveImagesOnHierarchy.ForEach(effectiveImage =>
            {
                effectTypes.Add(effectiveImage.FilterType);
                overwriteColors.Add(effectiveImage.OverwriteColor);
            });

            if (null == graphicsColors)
            {
                graphicsColors = new List<Color>();
            }

            graphicsColors.Clear();

            graphicsOnHierarchy.ForEach(g =>
            {
                graphicsColors.Add(g.color);
            });
        }
    }
}

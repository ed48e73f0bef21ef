/*
 * Fade overlay that places itself on a canvas's fading layer and starts faded out. Fading in and
 * out call the base Open and Close; the immediate variants call Opened and Closed.
 */
using System;
using UnityEngine;

namespace RenmeTra.UI.Fade {
    public class FadeModule : AnimatorUiBase ,IFadeModule {
        public void InitializeModule(UICanvas canvas) {
            gameObject.layer = canvas.LayerId;
            canvas.AddUI(gameObject, UICanvas.Layers.FadingLayer);
            FadeOutImmidiate();
        }

        public void FadeIn(Action onCompleteFade = null) {
            Open(onCompleteFade);
        }
        public void FadeOut(Action onCompleteFade = null) {
            Close(onCompleteFade);
        }

        public void FadeInImmidiate() {
            Opened();
        }
        public void FadeOutImmidiate() {
            Closed();
        }
    }
}

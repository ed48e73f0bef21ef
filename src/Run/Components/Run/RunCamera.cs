/*
 * Supplies the world-space rectangle that an orthographic camera sees, centered on the camera's
 * position. Initialize must run before the rectangle is read, because it caches the half extents
 * from the orthographic size and the screen aspect ratio.
 */
using UnityEngine;

namespace Run.Components.Run {
    /// <summary>
    /// ランケームのカメラ.
    /// </summary>
    [ RequireComponent( typeof( Camera ) ) ]
    public class RunCamera : MonoBehaviour {
        // カメラのアタッチ先.
        #region Inspector

        [ SerializeField ]
        private Camera attachedCamera;

        #endregion

        /// <summary>
        /// Half extents in world units; they stay 0 until Initialize runs, which makes
        /// CameraWorldRect a zero-size rectangle.
        /// </summary>
        private float orthographicWidth;
        private float orthographicHeight;


        #region Properties

        public Camera Camera { get { return attachedCamera ?? ( attachedCamera = GetComponent<Camera>() ); } }

        /// <summary>
        /// With size 5 on a 1920×1080 screen, the half width is about 8.89, so the rectangle is
        /// about 17.78 by 10.
        /// </summary>
        public Rect CameraWorldRect {
            get {
                return new Rect(
                    transform.position.x - orthographicWidth,
                    transform.position.y - orthographicHeight,
                    orthographicWidth  * 2,
                    orthographicHeight * 2 );
            }
        }

        #endregion


        /// <summary>
        /// 初期化.
        /// </summary>
        public void Initialize() {
            // Perspective cameras have no fixed world extent, so this stops before the half sizes
            // are computed.
            if ( Camera.orthographic == false ) {
                throw new System.InvalidOperationException( "Camera is no orthographic." );
            }

            orthographicHeight = Camera.orthographicSize;
            // Reads the screen size once, so a later resize is not reflected until Initialize runs
            // again.
            orthographicWidth  = orthographicHeight * ( ( float ) Screen.width / Screen.height );
        }

        #region Unity Event

        private void OnDestroy() {
            attachedCamera = null;
        }

        #endregion
    }
}

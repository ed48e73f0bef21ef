/*
 * Shows download progress on two bars and a text label. Each bar is filled by setting its
 * RectTransform's x scale. The per-file bar uses the given progress value. The overall bar uses
 * bytes when a total size is known and file counts otherwise. The RectTransforms are looked up
 * lazily on the first update.
 */
using RenmeTra.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Milarel.UI.Common.Dialog
{
	public class AssetBundleDownloadProgressUI : AnimatorUiBase
	{
		[SerializeField]
		private Image downloadProgress;

		[SerializeField]
		private Image downloadAllProgress;

		[SerializeField]
		private Text downloadedText;

		private bool isInitialized;

		private RectTransform downloadProgressRectTransform;

		private RectTransform downloadAllProgressRectTransform;

		public void AcceptDownloadProgress(float progress, int nowFileCount, int maxFileCount, ulong downloaded, ulong allDownloadSize)
		{
			InitializeProgress();
			// Only negative values are clamped; values above 1 pass through unchanged.
			if (progress < 0f)
			{
				progress = 0f;
			}
			Vector3 localScale = downloadProgressRectTransform.localScale;
			localScale.x = progress;
			downloadProgressRectTransform.localScale = localScale;
			localScale = downloadAllProgressRectTransform.localScale;
			// A zero total size switches both the overall bar and the label to file counts, e.g. 3
			// of 10 files gives scale 0.3 and "3 / 10".
			if (allDownloadSize > 0)
			{
				localScale.x = (float)downloaded / allDownloadSize;
				downloadAllProgressRectTransform.localScale = localScale;
				// Integer division truncates to whole KBytes, e.g. 512000 of 1024000 bytes shows
				// "500 / 1000 KByte".
				downloadedText.text = (int)(downloaded / 1024uL) + " / " + (int)(allDownloadSize / 1024uL) + " KByte";
			}
			else
			{
				localScale.x = (float)nowFileCount / maxFileCount;
				downloadAllProgressRectTransform.localScale = localScale;
				downloadedText.text = nowFileCount + " / " + maxFileCount;
			}
		}

		private void InitializeProgress()
		{
			// Caches the RectTransforms once so later updates skip GetComponent.
			if (!isInitialized)
			{
				downloadProgressRectTransform = downloadProgress.GetComponent<RectTransform>();
				downloadAllProgressRectTransform = downloadAllProgress.GetComponent<RectTransform>();
				isInitialized = true;
			}
		}
	}
}

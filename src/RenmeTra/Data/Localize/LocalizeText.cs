/*
 * Shows translated text on a UI Text component. Each component holds a text ID, and all live
 * components share one static language and one loaded text table. Setting Language unloads the old
 * table, loads the new one and raises a static event. Every component subscribed to that event in
 * Awake, so all of them rewrite their text; OnDestroy removes the subscription.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace RenmeTra.Data.Localize
{
    /// <summary>
    /// ローカライズテキスト
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class LocalizeText : MonoBehaviour
    {
        private static SystemLanguage defaultLanguage = SystemLanguage.Japanese;
        private static SystemLanguage currentLanguage = defaultLanguage;
        private static LocalizeTextData currentTextData;

        private static LocalizeTextData CurrentTextData {
            get {
                // When nothing is loaded, including after a failed language change, this loads the
                // default language rather than currentLanguage.
                return currentTextData ?? (currentTextData = LocalizeFileLoader.GetInstance().GetLocalizeData(defaultLanguage));
            }
        }

        /// <summary>
        /// 言語を反映する
        /// </summary>
        public static SystemLanguage Language {
            get { return currentLanguage; }
            set {
                // Setting the same language returns early, with no reload and no refresh.
                if (currentLanguage == value) {
                    return;
                }

                currentLanguage = value;

                if (currentTextData != null) {
                    // The previous table is unloaded before the next one is loaded.
                    Resources.UnloadAsset(currentTextData);
                    currentTextData = null;
                }
                currentTextData = LocalizeFileLoader.GetInstance().GetLocalizeData(currentLanguage);

                if (currentTextData == null) {
                    Debug.LogError("Language data [" + currentLanguage + "] is not found.");
                }

                // 言語変更イベントを呼ぶ
                UpdateAllLocalizeTexts();
            }
        }

        private static event Action onChangeLanguageEvent;

        /// <summary>
        /// すべてのローカライズテキストを更新する
        /// </summary>
        private static void UpdateAllLocalizeTexts()
        {
            if (onChangeLanguageEvent != null) {
                onChangeLanguageEvent();
            }
        }

        private Text textComponent;

        private Text TextComponent {
            get { return textComponent ?? (textComponent = this.GetComponent<Text>()); }
        }

        [SerializeField]
        private long textId;

        /// <summary>
        /// 翻訳テキストIDを設定する
        /// </summary>
        public long TextId {
            get { return textId; }
            set {
                textId = value;
                // Changing the ID rewrites the text at once.
                OnChangeLanguage();
            }
        }

        private bool initialized;

        private void Awake() {
            // Subscribes in Awake, so an object that has never been active does not receive
            // language changes; the text shows the current language from the start.
            AddEvents();
            OnChangeLanguage();
        }

        /// <summary>
        /// イベントを追加する
        /// </summary>
        private void AddEvents() {
            // Guards against a second subscription, which would refresh the text twice per change.
            if (initialized) {
                return;
            }
            onChangeLanguageEvent += this.OnChangeLanguage;
            initialized = true;
        }

        /// <summary>
        /// 言語変更時の処理
        /// </summary>
        private void OnChangeLanguage() {
            // Shows Unknown when no table could be loaded, and GetText's not-found text for an ID
            // the table lacks.
            TextComponent.text = CurrentTextData == null ? "Unknown" : CurrentTextData.GetText(this.textId);
        }

        private void OnDestroy() {
            onChangeLanguageEvent -= this.OnChangeLanguage;
        }
    }
}

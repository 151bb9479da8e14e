/*
 * Asset that holds the editor test override, the fallback image and translation key, and the list
 * of loading images, each tagged with the content types it suits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Training.Loading.ContentResolver {
    [CreateAssetMenu(
        fileName = "Data",
        menuName = "ScriptableObjects/LoadingScreenContentHolder",
        order = 1
    )]
    public class LoadingScreenContentDataHolder : ScriptableObject {
        /// <summary>
        /// The resolver uses these values only when running in the editor and only if the test
        /// image id is not empty.
        /// </summary>
        [Header("For testing purposes (editor only): ")]
        [SerializeField]
        private string testImageId;
        [SerializeField]
        private string testTranslationKey;
        /// <summary>
        /// Used when no image in the list is tagged with the requested content type.
        /// </summary>
        [Header("Data: ")]
        [SerializeField]
        private string fallbackImageId;
        [SerializeField]
        private string fallbackTranslationKey;
        [SerializeField]
        private List<LoadingScreenImageData> imagesData;

        public string TestImageId => testImageId;
        public string TestTranslationKey => testTranslationKey;

        public string FallbackImageId => fallbackImageId;
        public string FallbackTranslationKey => fallbackTranslationKey;

        public List<LoadingScreenImageData> ImagesData => imagesData;
    }
}

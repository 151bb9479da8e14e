/*
 * Serialized entry of one loading image: its id, its translation key and the content types it may
 * be shown for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sydenor.Backend.LoadingScreens;

namespace Sydenor.UI.Training.Loading.ContentResolver {
    [Serializable]
    public class LoadingScreenImageData {
        [SerializeField]
        private string imageId;
        [SerializeField]
        private string translationKey;
        [SerializeField]
        private List<TrainingLoadingScreenContentType> availableForContentTypes;
        
        public string ImageId => imageId;
        public string TranslationKey => translationKey;
        /// <summary>
        /// One entry can belong to several content types.
        /// </summary>
        public List<TrainingLoadingScreenContentType> AvailableForContentTypes => availableForContentTypes;
    }
}

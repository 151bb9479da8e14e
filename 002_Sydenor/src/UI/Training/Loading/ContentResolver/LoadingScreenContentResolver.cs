/*
 * Chooses the background image id and translation key for the training loading screen. Initialize
 * must run first: it loads the data asset from Resources and sorts every image into a list for
 * each content type it lists. GetRandomIdTuple then returns the editor test pair if one is set,
 * otherwise a random image for the type, otherwise the fallback pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sydenor.Backend.LoadingScreens;

namespace Sydenor.UI.Training.Loading.ContentResolver {
    public class LoadingScreenContentResolver {
        private const string DataPath = "Images/Backgrounds/TrainingLoading/_data";

        private readonly Dictionary<TrainingLoadingScreenContentType, List<LoadingScreenImageData>>
            contentTypeToImageData =
                new Dictionary<TrainingLoadingScreenContentType, List<LoadingScreenImageData>>();

        private string testImageId;
        private string testTranslationKey;
        private string fallbackImageId;
        private string fallbackTranslationKey;

        public void Initialize() {
            // A list is created for every enum value so that later lookups by content type always
            // find a key. Because Dictionary.Add is used, a second call to Initialize would throw.
            foreach (TrainingLoadingScreenContentType contentType in Enum.GetValues(
                         typeof(TrainingLoadingScreenContentType))) {
                contentTypeToImageData.Add(contentType, new List<LoadingScreenImageData>());
            }

            LoadingScreenContentDataHolder dataHolder =
                Resources.Load<LoadingScreenContentDataHolder>(DataPath);

            testImageId = dataHolder.TestImageId;
            testTranslationKey = dataHolder.TestTranslationKey;
            fallbackImageId = dataHolder.FallbackImageId;
            fallbackTranslationKey = dataHolder.FallbackTranslationKey;

            foreach (LoadingScreenImageData data in dataHolder.ImagesData) {
                foreach (TrainingLoadingScreenContentType contentType in data.AvailableForContentTypes) {
                    // An image that lists the same type twice is added twice, which doubles its
                    // chance of being picked.
                    contentTypeToImageData[contentType].Add(data);
                }
            }
        }

        public (string, string) GetRandomIdTuple(TrainingLoadingScreenContentType contentType) {
            // The dictionary stays empty until Initialize has filled it, so an empty one means
            // Initialize has not run yet.
            if (!contentTypeToImageData.Any()) {
                throw new InvalidOperationException("LoadingScreenContentResolver must be initialized first!");
            }

            if (Application.isEditor && !string.IsNullOrEmpty(testImageId)) {
                return (testImageId, testTranslationKey);
            }

            List<LoadingScreenImageData> contentData = contentTypeToImageData[contentType];
            if (contentData.Any()) {
                // Range with int arguments excludes the maximum, so the index runs from 0 to Count
                // - 1.
                LoadingScreenImageData data = contentData[UnityEngine.Random.Range(0, contentData.Count)];
                return (data.ImageId, data.TranslationKey);
            }

            return (fallbackImageId, fallbackTranslationKey);
        }
    }
}

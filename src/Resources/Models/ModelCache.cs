/*
 * Keeps one static dictionary of animated models by key, shared by every caller; LoadModel builds
 * and stores a model on first request, and FetchModel only reads entries back.
 */
using System;
using System.Collections.Generic;

using Cricket.Main.GameObject;

namespace Resources.Models {
    [System.Serializable]
    public class ModelCache {
        public static Dictionary<string, AnimatedModel> cache = new Dictionary<string, AnimatedModel>();

        /// <summary>
        /// Closes every cached model but leaves the entries in the dictionary.
        /// </summary>
        public static void Clear() {
            foreach (string key in cache.Keys) {
                cache [key].Close();
            }
        }
        public static void AddModel(string key, AnimatedModel model) {
            if (!cache.ContainsKey(key)) {
                cache.Add(key, model);
            } else {
                cache [key] = model;
            }
        }
        /// <summary>
        /// When the key already exists, the cached model is returned and filename, scale, swap and
        /// flip are ignored.
        /// </summary>
        public static AnimatedModel LoadModel(string filename, string key, float[] scale, bool swap, bool flip) {
            if (!cache.ContainsKey(key)) {
                cache.Add(key, new AnimatedModel(filename, scale, swap, flip));
                return cache [key];
            } else {
                return cache [key];
            }
        }
        public static AnimatedModel FetchModel(string key) {
            // With 3D turned off this returns null even for cached keys.
            if (!OptionsManager.Instance.Use3D)
                return null;

            if (cache.ContainsKey(key)) {
                return cache [key];
            } else {
                return null;
            }
        }
        /// <summary>
        /// Removes the entry without calling Close on the model.
        /// </summary>
        public static void UnloadModel(string key) {
            if (cache.ContainsKey(key)) {
                cache.Remove(key);
            }
        }
    }

}

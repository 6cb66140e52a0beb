/*
 * Reads and writes two JSON files in Application.persistentDataPath: the current run and overall
 * progress. Game builds the data objects being saved. Each write goes to a temporary file that
 * then replaces the old file, keeping the previous one as .bak. Loading returns false, not an
 * exception, for a missing or empty file or JSON that fails to parse.
 */
namespace Pawnbarian
{
    using System;
    using System.IO;
    using UnityEngine;
    using static Pawnbarian.Game;

    public class SaveManager
    {
        private Game game;
        private const string runName = "run.json";
        private const string progressName = "progress.json";
        private string runPath;
        private string progressPath;

        public SaveManager(Game game)
        {
            this.game = game;
            // Paths are fixed once here; persistentDataPath is read only at construction.
            runPath = Path.Combine(Application.persistentDataPath, runName);
            progressPath = Path.Combine(Application.persistentDataPath, progressName);
        }

        public void SaveRun(GameState gameState)
        {
            var data = game.ToRunSaveData(gameState);

            SaveData(data, runPath);
        }

        public void SaveProgress()
        {
            var data = game.ProgressData;

            SaveData(data, progressPath);
        }

        /// <summary>
        /// Deleting an absent run is a no-op, so calling it twice is harmless.
        /// </summary>
        public void DeleteRun()
        {
            if (!File.Exists(runPath))
            {
                return;
            }

            File.Delete(runPath);
        }

        public bool TryLoadRun(out RunSaveData data)
        {
            string json = LoadTextFile(runPath);

            return TryLoadData(json, out data);
        }

        public bool TryLoadProgress(out ProgressSaveData data)
        {
            string json = LoadTextFile(progressPath);

            return TryLoadData(json, out data);
        }

        /// <summary>
        /// An empty string is what LoadTextFile returns for a missing file, so this treats it as no
        /// save. For class types, data is null whenever false is returned.
        /// </summary>
        public bool TryLoadData<T>(string json, out T data)
        {
            if (json == "")
            {
                data = default;
                return false;
            }

            try
            {
                data = JsonUtility.FromJson<T>(json);
                return true;
            }
            catch (ArgumentException exception)
            {
                // JsonUtility reports malformed JSON with ArgumentException; it is logged and
                // treated as no save, so the caller can start fresh.
                Debug.LogError($"[{nameof(SaveManager)}.{nameof(TryLoadData)}] Can't parse json file; likely corrupted. {exception}");
                data = default;
                return false;
            }
        }

        public string LoadTextFile(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            return File.ReadAllText(path);
        }

        private string SaveData(object serializableData, string path)
        {
            string json = JsonUtility.ToJson(serializableData);

            SaveTextFile(path, json);

            return json;
        }

        private void SaveTextFile(string path, string content)
        {
            // The full content goes to a sibling .tmp file first, so a write interrupted at this
            // point leaves the previous save untouched.
            var tempFilePath = path + ".tmp";

            File.WriteAllText(tempFilePath, content);

            if (File.Exists(path))
            {
                try
                {
                    // Swaps the .tmp file into place and moves the prior save to path.bak,
                    // overwriting any older .bak.
                    File.Replace(tempFilePath, path, path + ".bak");
                }
                catch (IOException exception)
                {
                    Debug.LogError($"[{nameof(SaveManager)}.{nameof(SaveTextFile)}] {exception}");
                    // Falls back to writing the content straight over the target; the .tmp file
                    // stays on disk in this branch.
                    File.WriteAllText(path, content);
                }
            }
            else
            {
                // First save for this path: the .tmp file is renamed to the final name.
                File.Move(tempFilePath, path);
            }
        }

        /// <summary>
        /// Copies the run file to a name ending in a ten-digit UTC timestamp and .bak, overwriting
        /// a copy that has the same name. An absent run makes no copy.
        /// </summary>
        public void BackupRun()
        {
            if (!File.Exists(runPath))
            {
                return;
            }

            // The timestamp has minute resolution, so two backups in the same minute share a name,
            // and the later one replaces the earlier.
            var timestamp = System.DateTime.UtcNow.ToString("yyMMddHHmm");

            File.Copy(runPath, $"{runPath}.{timestamp}.bak", true);
        }
    }
}

/*
 * Gets the game's local data and character models ready at startup. A marker file named after the
 * running version makes the upgrade chain run once per version. Those steps delete cached .png and
 * .bdb files, re-run statistics inserts, or clear settings flags that SetupDB reads later. SetupDB
 * opens or creates cricket.db, builds its schema once behind the "migrated-db" setting and loads
 * the bundled statistics once behind "loaded-stats". The Load methods load each character model
 * into ModelCache, then add rotated or shortened copies of its animations that other code looks up
 * by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cricket.Main.GameObject.Config;
using Cricket.Utility.Maths;
using GameEngine.Database;

namespace Cricket.Main
{
    /// <summary>
    /// Static startup steps with no fields of their own; what they share is SettingsManager flags,
    /// files in Game.WriteFolder and the "main" database connection.
    /// </summary>
    class Startup
    {

        /// <summary>
        /// Deletes each file directly in Game.WriteFolder whose extension matches one entry of a
        /// '|'-separated list; subfolders are not searched.
        /// </summary>
        private static void DeleteAll(string filter)
        {
            // Delete files to force overwrite
            DirectoryInfo d = new DirectoryInfo(Game.WriteFolder);
            // Each entry must include the leading dot, because FileInfo.Extension does:
            // ".png|.bdb" becomes { ".png", ".bdb" } and matches "logo.png" but not "png".
            var parts = filter.Split('|');
            // The folder is read when this runs, so files written later are untouched; an empty
            // folder simply deletes nothing.
            foreach (FileInfo file in d.GetFiles())
            {
                // Lower-casing only the file's extension makes "Team.BDB" match ".bdb", so the
                // filter entries themselves must be written in lower case to match at all.
                var ext = file.Extension.ToLower();
                var found = false;
                foreach (var part in parts)
                {
                    // One matching entry is enough; the break skips the rest of the list for this
                    // file.
                    if (ext == part)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    file.Delete();
                }
            }
        }

        /// <summary>
        /// Clears both statistics tables and then runs every line of the StatsSQL asset as its own
        /// command, so rows loaded earlier are replaced rather than duplicated.
        /// </summary>
        private static void ReloadStats()
        {
            DatabaseManager.Instance.ExecuteCommand("main", "delete from espn_bat");
            DatabaseManager.Instance.ExecuteCommand("main", "delete from espn_bowl");
            // Each line is passed to ExecuteCommand on its own, so the asset needs one complete
            // statement per line.
            string[] lines = Game.AssetToLines(Game.StatsSQL);
            foreach (var l in lines)
            {
                DatabaseManager.Instance.ExecuteCommand("main", l);
            }
        }
        /// <summary>
        /// Rebuilds the cached team and player data from TeamBDB and PlayerBDB unless the
        /// "fixed-players-3016" setting already reads "true".
        /// </summary>
        private static void MigrateToVersion3016()
        {
            if (!Main.GameObject.Config.SettingsManager.Instance.SettingIs("fixed-players-3016", "true"))
            {
                Main.GameObject.TeamManager.CacheTeams(Game.TeamBDB);
                Main.GameObject.PlayerDescriptionManager.CachePlayers(Game.PlayerBDB);
            }
        }

        /// <summary>
        /// Reloads the statistics once, guarded by its own flag, and sets that flag only after
        /// ReloadStats returns, so a failure part way leaves the step to run again.
        /// </summary>
        private static void MigrateToVersion3015()
        {
            if (!Main.GameObject.Config.SettingsManager.Instance.SettingIs("loaded-stats-3015", "true"))
            {
                ReloadStats();
                Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("loaded-stats-3015", "true");
            }
        }

        /// <summary>
        /// Same pattern as MigrateToVersion3015 with a separate flag, so each step decides on its
        /// own whether it has run.
        /// </summary>
        private static void MigrateToVersion3014()
        {

            if (!Main.GameObject.Config.SettingsManager.Instance.SettingIs("loaded-stats-3014", "true"))
            {
                ReloadStats();
                Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("loaded-stats-3014", "true");
            }

        }

        /// <summary>
        /// Deleting the cached .png and .bdb files makes them be written again when they are next
        /// needed.
        /// </summary>
        private static void MigrateToVersion3013()
        {
            DeleteAll(".png|.bdb");
        }

        private static void MigrateToVersion3012()
        {
            DeleteAll(".png|.bdb");
        }

        /// <summary>
        /// Besides clearing cached files, sets "loaded-stats" to false, so the next SetupDB run
        /// replays the statistics asset.
        /// </summary>
        private static void MigrateToVersion3011()
        {
            DeleteAll(".png|.bdb");
            // Saved at once to settings.cfg so the reset flag is on disk even if startup stops
            // before settings are saved elsewhere.
            Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("loaded-stats", "false");
            Main.GameObject.Config.SettingsManager.Instance.Save("settings.cfg");
        }

        /// <summary>
        /// Runs the callback at most once per Game.VERSION, using a marker file in Game.WriteFolder
        /// as the record.
        /// </summary>
        private static void Migrate(Action callback)
        {
            // For example, with VERSION "3016" the marker is WriteFolder +
            // "updated-to-version-3016.txt"; a new VERSION gives a new name, so the chain runs
            // again after an upgrade.
            var fileName = Game.WriteFolder + "updated-to-version-" + Game.VERSION + ".txt";
            if (!File.Exists(fileName))
            {
                callback();
                // The marker is written only after the callback returns; if the callback throws,
                // no marker exists and the whole chain repeats at the next start.
                File.WriteAllText(fileName, "run");
            }
        }

        /// <summary>
        /// The steps run oldest first, and the flag-guarded ones (3014 to 3016) skip their work
        /// when their setting is already "true".
        /// </summary>
        public static void CheckVersionUpgradeAndDeleteOldFiles()
        {
            Migrate(() =>
            {
                // 3011 runs first and sets "loaded-stats" to false; a later SetupDB call reads
                // that flag and reloads the statistics.
                MigrateToVersion3011();
                MigrateToVersion3012();
                MigrateToVersion3013();
                MigrateToVersion3014();
                MigrateToVersion3015();
                MigrateToVersion3016();
            });
        }

        /// <summary>
        /// Opens the "main" connection to cricket.db, builds all tables, added columns and indexes
        /// while "migrated-db" is not "true", then loads statistics while "loaded-stats" is not
        /// "true".
        /// </summary>
        public static void SetupDB()
        {
            // Open or create DB
            if (File.Exists(Game.WriteFolder + "cricket.db"))
            {
                // The file exists here, so the second argument is false; it is true only in the
                // branch below, where cricket.db has not been made yet.
                DatabaseManager.Instance.OpenConnection("main", Game.WriteFolder + "cricket.db", false, true, false, true);
            }
            else
            {
                DatabaseManager.Instance.OpenConnection("main", Game.WriteFolder + "cricket.db", true, true, false, true);
            }

            // Migrate DB if needed
            if (!Main.GameObject.Config.SettingsManager.Instance.SettingIs("migrated-db", "true"))
            {
                // Every CreateTable in this block is guarded by DoesTableExist, so running the
                // block again after a failure part way only makes the tables still missing.
                if (!DatabaseManager.Instance.DoesTableExist("main", "unlocked"))
                {
                    DatabaseManager.Instance.CreateTable("main", "unlocked", "id",
                                                                              new string[] { "type", "description" },
                                                                              new string[] { "integer", "text" });
                }

                if (!DatabaseManager.Instance.DoesTableExist("main", "espn_bat"))
                {
                    // Only player (text) and mode (integer) are typed; every statistic column,
                    // from Mat to St, is stored as text.
                    DatabaseManager.Instance.CreateTable("main", "espn_bat", "id",
                                                                                new string[] { "player", "mode", "Mat", "Inns", "NO", "Runs", "HS", "Ave", "BF", "SR", "Hundreds", "Fifties", "Fours", "Sixes", "Ct", "St" },
                                                                                new string[] { "text", "integer", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text" });
                }

                if (!DatabaseManager.Instance.DoesTableExist("main", "espn_bowl"))
                {
                    // The bowling statistics follow the same layout: player and mode, then every
                    // figure as text.
                    DatabaseManager.Instance.CreateTable("main", "espn_bowl", "id",
                                                                                new string[] { "player", "mode", "Mat", "Inns", "Balls", "Runs", "Wkts", "BBI", "BBM", "Ave", "Econ", "SR", "Fours", "Fives", "Tens" },
                                                                                new string[] { "text", "integer", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text", "text" });
                }

                if (!DatabaseManager.Instance.DoesTableExist("main", "innings_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "innings_history", "id",
                                                                              new string[] { "profile", "game_id", "team1", "team2", "runs", "wickets", "mode" },
                                                                              new string[] { "text", "integer", "text", "text", "integer", "integer", "integer" });
                }
                {
                    // The columns that newer code writes, for a table made just now as for one
                    // that already existed; the end of a match inserts rows with all of them.
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column inning integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column wides integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column noballs integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column legbyes integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column byes integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table innings_history add column balls integer");
                }
                // The statements run in order inside one try; an index that already exists is
                // left as it is, so the indexes after it are still made.
                try
                {
                    // These indexes come after the added columns, so Idx_IH_inning can index the
                    // inning column added just above.
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_profile ON innings_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_team1 ON innings_history(team1 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_team2 ON innings_history(team2 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_runs ON innings_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_wickets ON innings_history(wickets ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_mode ON innings_history(mode ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_game_id ON innings_history(game_id ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_IH_inning ON innings_history(inning ASC)");
                }
                catch (Exception) { }




                // The created column list has no match_id, team1, team2, inning_id, how_out or
                // minutes. Those columns are added after it, as for a table that already existed.
                if (!DatabaseManager.Instance.DoesTableExist("main", "batting_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "batting_history", "id",
                                                                              new string[] { "profile", "player", "team", "runs", "balls", "fours", "sixes", "not_out", "balls_fifty", "balls_hundred", "mode" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "integer", "integer", "integer", "integer", "integer", "integer" });
                }
                {
                    // The added columns come after the existing ones, so batting_history ends with
                    // match_id, team1, team2, inning_id, how_out and minutes.
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column match_id integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column team1 text");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column team2 text");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column inning_id integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column how_out text");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table batting_history add column minutes integer");
                }
                try
                {
                    // Idx_BH_match_id, Idx_BH_inning_id and Idx_BH_how_out rely on the columns
                    // added in the block above.
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_profile ON batting_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_player ON batting_history(player ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_team ON batting_history(team ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_runs ON batting_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_not_out ON batting_history(not_out ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_mode ON batting_history(mode ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_match_id ON batting_history(match_id ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_inning_id ON batting_history(inning_id ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH_how_out ON batting_history(how_out ASC)");
                }
                catch (Exception) { }

                // As with batting_history, the extra columns are added after the table is made.
                if (!DatabaseManager.Instance.DoesTableExist("main", "bowling_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "bowling_history", "id",
                                                                              new string[] { "profile", "player", "team", "balls", "maidens", "runs", "wickets", "mode" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "integer", "integer", "integer" });
                }
                {
                    // bowling_history gets four extras columns (wides, noballs, legbyes, byes)
                    // besides match and innings ids; innings_history gets the same four plus
                    // balls.
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column match_id integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column team1 text");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column team2 text");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column inning_id integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column wides integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column noballs integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column legbyes integer");
                    DatabaseManager.Instance.ExecuteCommand("main", "alter table bowling_history add column byes integer");
                }
                try
                {
                    // An exception from any statement ends the try early, so the indexes after it
                    // in this list are not made on that run.
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_profile ON bowling_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_player ON bowling_history(player ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_team ON bowling_history(team ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_wickets ON bowling_history(wickets ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_runs ON bowling_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_mode ON bowling_history(mode ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_team1 ON bowling_history(team1 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_team2 ON bowling_history(team2 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_match_id ON bowling_history(match_id ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX IF NOT EXISTS Idx_BH2_inning_id ON bowling_history(inning_id ASC)");
                }
                catch (Exception) { }



                // profiles holds only a name beside the id key.
                if (!DatabaseManager.Instance.DoesTableExist("main", "profiles"))
                {
                    DatabaseManager.Instance.CreateTable("main", "profiles", "id",
                                                                              new string[] { "name" },
                                                                              new string[] { "text" });
                }

                // Each achievement row carries its own profile text, so the same achievement name
                // can appear once per profile.
                if (!DatabaseManager.Instance.DoesTableExist("main", "achievements"))
                {
                    DatabaseManager.Instance.CreateTable("main", "achievements", "id",
                                                                              new string[] { "name", "description", "rule", "level", "points", "profile" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "text" });
                }
                // status is created with username, password and serial columns; this file only
                // creates the table and writes no rows to it.
                if (!DatabaseManager.Instance.DoesTableExist("main", "status"))
                {
                    DatabaseManager.Instance.CreateTable("main", "status", "id",
                                                                              new string[] { "username", "password", "serial" },
                                                                              new string[] { "text", "text", "text" });
                }
                if (!DatabaseManager.Instance.DoesTableExist("main", "innings_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "innings_history", "id",
                                                                              new string[] { "profile", "game_id", "team1", "team2", "runs", "wickets", "mode" },
                                                                              new string[] { "text", "integer", "text", "text", "integer", "integer", "integer" });
                }
                try
                {
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_profile ON innings_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_team1 ON innings_history(team1 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_team2 ON innings_history(team2 ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_runs ON innings_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_wickets ON innings_history(wickets ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_mode ON innings_history(mode ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_game_id ON innings_history(game_id ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_IH_inning ON innings_history(inning ASC)");
                }
                catch (Exception) { }

                if (!DatabaseManager.Instance.DoesTableExist("main", "batting_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "batting_history", "id",
                                                                              new string[] { "profile", "player", "team", "runs", "balls", "fours", "sixes", "not_out", "balls_fifty", "balls_hundred", "mode" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "integer", "integer", "integer", "integer", "integer", "integer" });
                }
                try
                {
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_profile ON batting_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_player ON batting_history(player ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_team ON batting_history(team ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_runs ON batting_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_not_out ON batting_history(not_out ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_mode ON batting_history(mode ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH_match_id ON batting_history(match_id ASC)");
                }
                catch (Exception) { }

                if (!DatabaseManager.Instance.DoesTableExist("main", "bowling_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "bowling_history", "id",
                                                                              new string[] { "profile", "player", "team", "balls", "maidens", "runs", "wickets", "mode" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "integer", "integer", "integer" });
                }
                try
                {
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_profile ON bowling_history(profile ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_player ON bowling_history(player ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_team ON bowling_history(team ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_wickets ON bowling_history(wickets ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_runs ON bowling_history(runs ASC)");
                    DatabaseManager.Instance.ExecuteCommand("main", "CREATE INDEX Idx_BH2_mode ON bowling_history(mode ASC)");
                }
                catch (Exception) { }


                if (!DatabaseManager.Instance.DoesTableExist("main", "profiles"))
                {
                    DatabaseManager.Instance.CreateTable("main", "profiles", "id",
                                                                              new string[] { "name" },
                                                                              new string[] { "text" });
                }

                if (!DatabaseManager.Instance.DoesTableExist("main", "challenge_history"))
                {
                    DatabaseManager.Instance.CreateTable("main", "challenge_history", "id",
                                                                              new string[] { "title" },
                                                                              new string[] { "text" });
                }

                // The end of a match reads and writes each team's ranking here.
                if (!DatabaseManager.Instance.DoesTableExist("main", "team_ranking"))
                {
                    // score is the only real column in the schema, so a ranking can hold
                    // fractions.
                    DatabaseManager.Instance.CreateTable("main", "team_ranking", "id",
                                                                              new string[] { "profile", "team", "score", "mode" },
                                                                              new string[] { "text", "text", "real", "integer" });
                }

                if (!DatabaseManager.Instance.DoesTableExist("main", "achievements"))
                {
                    DatabaseManager.Instance.CreateTable("main", "achievements", "id",
                                                                              new string[] { "name", "description", "rule", "level", "points", "profile" },
                                                                              new string[] { "text", "text", "text", "integer", "integer", "text" });
                }



                // The flag is set only after every step above has returned, so an exception
                // anywhere in the block leaves it unset and the block runs again at the next
                // start.
                Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("migrated-db", "true");

            }

            // ReloadStats deletes existing rows first, so a later reset of the flag does not
            // insert the same statistics twice; without its tables the lines are replayed alone.
            if (!Main.GameObject.Config.SettingsManager.Instance.SettingIs("loaded-stats", "true"))
            {
                // When espn_bat exists, ReloadStats empties espn_bat and espn_bowl before
                // replaying the asset.
                if (DatabaseManager.Instance.DoesTableExist("main", "espn_bat"))
                    ReloadStats();
                else
                    foreach (var l in Game.AssetToLines(Game.StatsSQL))
                        DatabaseManager.Instance.ExecuteCommand("main", l);
                // Set after the inserts, so a failure while loading leaves the flag unset and
                // loading is tried again next time.
                Main.GameObject.Config.SettingsManager.Instance.UpdateSetting("loaded-stats", "true");
            }
            

        }


        /// <summary>
        /// Applies a resolution chosen earlier: -1 in NewWidth or NewHeight means nothing is
        /// pending.
        /// </summary>
        public static void ChangeResolution()
        {
            // Both values are needed; NewWidth 1280 with NewHeight -1 changes nothing and leaves
            // the request pending.
            if (Main.GameObject.OptionsManager.Instance.NewWidth != -1 && Main.GameObject.OptionsManager.Instance.NewHeight != -1)
            {
                Main.GameObject.OptionsManager.Instance.Width = Main.GameObject.OptionsManager.Instance.NewWidth;
                Main.GameObject.OptionsManager.Instance.Height = Main.GameObject.OptionsManager.Instance.NewHeight;
                // Resetting to -1 after copying keeps a second call from applying the same change
                // again.
                Main.GameObject.OptionsManager.Instance.NewWidth = -1;
                Main.GameObject.OptionsManager.Instance.NewHeight = -1;
                // The saved options go to Game.APPFOLDER, while the database and migration markers
                // live in Game.WriteFolder.
                Main.GameObject.OptionsManager.Instance.Save(Game.APPFOLDER + Game.OptionsINI);
            }
        }

        /// <summary>
        /// Loads the fielder model and sets a Y rotation for each animation from words found in its
        /// key.
        /// </summary>
        public static void LoadFielder()
        {
            // The model is stored in ModelCache under the key "fielder" and fetched back by that
            // key on the next line; each axis is scaled by 0.175.
            global::Resources.Models.ModelCache.LoadModel("models" + Game.PATH_SEPARATOR + "fielder" + Game.PATH_SEPARATOR + "fielder.cc3d", "fielder", new float[] { 0.175f, 0.175f, 0.175f }, true, true);
            var model = global::Resources.Models.ModelCache.FetchModel("fielder");

            // "base" is a renamed copy of "idle", added before the loop so it also gets the
            // rotation rules.
            model.Animations.Add("base", model.Animations["idle"].Copy("base"));

            // The loop changes only the animation objects and never the set of keys, so it can run
            // over Keys directly.
            foreach (var k in model.Animations.Keys)
            {
                // DefaultRotation can be null; a fresh vector is assigned first so setting Y below
                // has an object to set.
                if (model.Animations[k].DefaultRotation == null)
                    model.Animations[k].DefaultRotation = new Vector3D();
                // The matching is case-sensitive and looks for the word anywhere in the key.
                // "dive" alone gives Y = π/2 + π/24 ≈ 1.7017, but a "left" or "right" check
                // further down can replace it.
                if (k.IndexOf("dive") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)((Math.PI / 2) + (Math.PI / 24));
                }
                // Left keys get Y = -(3π/2 + 0.1) ≈ -4.8124 and right keys -(π/2 + 0.1) ≈ -1.6708,
                // whether or not they also contain "dive".
                if (k.IndexOf("left") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI + (Math.PI / 2)) + 0.1);
                }
                else if (k.IndexOf("right") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI / 2) + 0.1);
                }
                else if (k.IndexOf("dive") == -1)
                {
                    // Keys with none of the three words, such as "idle" or "base", face Y = π.
                    model.Animations[k].DefaultRotation.Y = (float)(Math.PI);
                }
            }
        }

        /// <summary>
        /// Loads the batsman model and its pads, bat and body regions, then builds direction
        /// variants and single-frame poses from the stock animations.
        /// </summary>
        public static void LoadBatsman()
        {
            global::Resources.Models.ModelCache.LoadModel("models" + Game.PATH_SEPARATOR + "batsman" + Game.PATH_SEPARATOR + "batsman.cc3d", "batsman", new float[] { 0.175f, 0.175f, 0.175f }, true, true);
            var model = global::Resources.Models.ModelCache.FetchModel("batsman");

            // The three regions come from separate .v files in the batsman model folder.
            model.LoadRegion("pads", "models" + Game.PATH_SEPARATOR + "batsman" + Game.PATH_SEPARATOR + "pads.v");
            model.LoadRegion("bat", "models" + Game.PATH_SEPARATOR + "batsman" + Game.PATH_SEPARATOR + "bat.v");
            model.LoadRegion("body", "models" + Game.PATH_SEPARATOR + "batsman" + Game.PATH_SEPARATOR + "body.v");

            // Direction variants are copies turned about Z: π for "up" (and base2), π/2 for
            // "walk_left", 3π/2 for "walk_right".
            model.Animations.Add("ground_up", model.Animations["ground"].Copy("ground_up"));
            model.Animations["ground_up"].DefaultRotation = new Vector3D(0, 0, (float)Math.PI);
            model.Animations.Add("walk_up", model.Animations["walk"].Copy("walk_up"));
            model.Animations["walk_up"].DefaultRotation = new Vector3D(0, 0, (float)Math.PI);
            model.Animations.Add("walk_left", model.Animations["walk"].Copy("walk_up"));
            model.Animations["walk_left"].DefaultRotation = new Vector3D(0, 0, (float)(Math.PI / 2));
            model.Animations.Add("walk_right", model.Animations["walk"].Copy("walk_up"));
            model.Animations["walk_right"].DefaultRotation = new Vector3D(0, 0, (float)(Math.PI + Math.PI / 2));
            model.Animations.Add("run_up", model.Animations["run"].Copy("run_up"));
            model.Animations["run_up"].DefaultRotation = new Vector3D(0, 0, (float)Math.PI);
            // "waiting" and "base" are set through the indexer rather than Add, so each gets a new
            // copy of "idle" under that key.
            model.Animations["waiting"] = model.Animations["idle"].Copy("waiting");
            model.Animations["base"] = model.Animations["idle"].Copy("base");
            model.Animations.Add("run_down", model.Animations["run"]);
            model.Animations["run_down"].DefaultRotation = new Vector3D(0, 0, (float)0);

            // base2 is copied from walk_up, so it has to come after walk_up is added; its Z is
            // then set to π.
            model.Animations.Add("base2", model.Animations["walk_up"].Copy("base2"));
            model.Animations["base2"].DefaultRotation = new Vector3D(0, 0, (float)(Math.PI));

            // idle3 is turned to π before idle4 is copied from it; idle4 is then set back to 0, so
            // the two face opposite ways.
            model.Animations["idle3"].DefaultRotation = new Vector3D(0, 0, (float)(Math.PI));
            model.Animations["idle2"].DefaultRotation = new Vector3D(0, 0, (float)(Math.PI));

            model.Animations.Add("idle4", model.Animations["idle3"].Copy("idle3"));
            model.Animations["idle4"].DefaultRotation = new Vector3D(0, 0, (float)(0));

            // Frames are removed from the end until one is left, turning the walk cycle into a
            // still pose. A 30-frame walk keeps only frame 0, and an animation with no frames is
            // left empty.
            while (model.Animations["base2"].Frames.Count > 1)
                model.Animations["base2"].Frames.RemoveAt(model.Animations["base2"].Frames.Count - 1);

            // base3 is the same first-frame pose, taken from "walk" with whatever rotation the
            // copy carries.
            model.Animations.Add("base3", model.Animations["walk"].Copy("base3"));
            while (model.Animations["base3"].Frames.Count > 1)
                model.Animations["base3"].Frames.RemoveAt(model.Animations["base3"].Frames.Count - 1);

        }

        /// <summary>
        /// Loads the bowler model, gives "base" as a copy of "idle", and sets Y = π for the run-up
        /// and delivery animations before the shared rotation rules.
        /// </summary>
        public static void LoadBowler()
        {
            global::Resources.Models.ModelCache.LoadModel("models" + Game.PATH_SEPARATOR + "bowler" + Game.PATH_SEPARATOR + "bowler.cc3d", "bowler", new float[] { 0.175f, 0.175f, 0.175f }, true, true);
            var model = global::Resources.Models.ModelCache.FetchModel("bowler");
            model.Animations.Add("base", model.Animations["idle"].Copy("base"));
            // These five are given new vectors with Y = π and X, Z = 0; the loop below sets Y to π
            // again for them, since none of their keys contains "dive", "left" or "right".
            model.Animations["bowl_fast"].DefaultRotation = new Vector3D(0, (float)Math.PI, 0);
            model.Animations["runup_fast"].DefaultRotation = new Vector3D(0, (float)Math.PI, 0);
            model.Animations["bowl_off"].DefaultRotation = new Vector3D(0, (float)Math.PI, 0);
            model.Animations["bowl_leg"].DefaultRotation = new Vector3D(0, (float)Math.PI, 0);
            model.Animations["runup_slow"].DefaultRotation = new Vector3D(0, (float)Math.PI, 0);
            // The same word rules as for the fielder: "dive" ≈ 1.7017, "left" ≈ -4.8124, "right" ≈
            // -1.6708, anything else π.
            foreach (var k in model.Animations.Keys)
            {
                if (model.Animations[k].DefaultRotation == null)
                    model.Animations[k].DefaultRotation = new Vector3D();
                if (k.IndexOf("dive") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)((Math.PI / 2) + (Math.PI / 24));
                }
                if (k.IndexOf("left") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI + (Math.PI / 2)) + 0.1);
                }
                else if (k.IndexOf("right") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI / 2) + 0.1);
                }
                else if (k.IndexOf("dive") == -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)(Math.PI);
                }
            }
        }

        /// <summary>
        /// Loads the wicketkeeper model under the key "keeper", gives it a clothing texture, and
        /// applies the fielder rotation rules plus a Z turn for celebrations.
        /// </summary>
        public static void LoadKeeper()
        {
            global::Resources.Models.ModelCache.LoadModel("models" + Game.PATH_SEPARATOR + "wicketKeeper" + Game.PATH_SEPARATOR + "wicketkeeper.cc3d", "keeper", new float[] { 0.175f, 0.175f, 0.175f }, true, true);
            var model = global::Resources.Models.ModelCache.FetchModel("keeper");
            // The texture path is built from the same folder as the model, with scale argument 1.
            model.Texture = global::Resources.Textures.TextureManager.Instance.GetTexture("models" + Game.PATH_SEPARATOR + "wicketKeeper" + Game.PATH_SEPARATOR + "Cricketer_clothing_team1.png", true, 1f);
            // Removing an existing "base" first means Add below always finds the key free and the
            // new "base" is always a copy of "idle".
            if (model.Animations.ContainsKey("base"))
                model.Animations.Remove("base");
            model.Animations.Add("base", model.Animations["idle"].Copy("base"));
            foreach (var k in model.Animations.Keys)
            {
                if (model.Animations[k].DefaultRotation == null)
                    model.Animations[k].DefaultRotation = new Vector3D();
                if (k.IndexOf("dive") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)((Math.PI / 2) + (Math.PI / 24));
                }
                // Celebrate keys get Z = π as well; their Y still follows the left/right/other
                // rules below, which change only Y.
                if (k.IndexOf("celebrate") != -1)
                {
                    model.Animations[k].DefaultRotation.Z = (float)(Math.PI);
                }
                if (k.IndexOf("left") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI + (Math.PI / 2)) + 0.1);
                }
                else if (k.IndexOf("right") != -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)-((Math.PI / 2) + 0.1);
                }
                else if (k.IndexOf("dive") == -1)
                {
                    model.Animations[k].DefaultRotation.Y = (float)(Math.PI);
                }
            }
        }

        /// <summary>
        /// Loads the umpire model and adds facing variants of each signal, then rotates every
        /// animation according to the suffix of its key.
        /// </summary>
        public static void LoadUmpire()
        {
            float[] scale = { 0.175f, 0.175f, 0.175f };
            global::Resources.Models.ModelCache.LoadModel("models" + Game.PATH_SEPARATOR + "umpire" + Game.PATH_SEPARATOR + "umpire.cc3d", "umpire", scale, true, true);
            var model = global::Resources.Models.ModelCache.FetchModel("umpire");
            // Each "_up" copy keeps the stock signal and gets the same facing as the originals;
            // only wide, noball, base and out also get "_left" variants, and only base and out get
            // "_right".
            model.Animations.Add("base_up", model.Animations["base"].Copy("base_up"));
            model.Animations.Add("six_up", model.Animations["six"].Copy("six_up"));
            model.Animations.Add("four_up", model.Animations["four"].Copy("four_up"));
            model.Animations.Add("wide_up", model.Animations["wide"].Copy("wide_up"));
            model.Animations.Add("noball_up", model.Animations["noball"].Copy("noball_up"));
            model.Animations.Add("wide_left", model.Animations["wide"].Copy("wide_left"));
            model.Animations.Add("noball_left", model.Animations["noball"].Copy("noball_left"));

            model.Animations.Add("out_up", model.Animations["out"].Copy("out_up"));
            model.Animations.Add("bye_up", model.Animations["bye"].Copy("bye_up"));
            // Whichever of "legbye" and "leg" the model has is copied; the other is never looked
            // up, so the model needs only one of them.
            if (model.Animations.ContainsKey("legbye"))
                model.Animations.Add("legbye_up", model.Animations["legbye"].Copy("legbye_up"));
            else
                model.Animations.Add("leg_up", model.Animations["leg"].Copy("leg_up"));

            // base_left and base_right are copies of the same stock "base" and differ only by the
            // Z turn given in the loop.
            model.Animations.Add("base_left", model.Animations["base"].Copy("base_left"));
            model.Animations.Add("out_left", model.Animations["out"].Copy("out_left"));

            model.Animations.Add("base_right", model.Animations["base"].Copy("base_right"));
            model.Animations.Add("out_right", model.Animations["out"].Copy("out_right"));

            // As in the other loaders, this runs after every copy is added, so each new key is
            // rotated too.
            foreach (var k in model.Animations.Keys)
            {
                if (model.Animations[k].DefaultRotation == null)
                    model.Animations[k].DefaultRotation = new Vector3D();
                // Keys ending in "_up" and keys with no underscore at all, such as "six" or "out",
                // get X = π and Z = π.
                if (k.EndsWith("_up") || k.IndexOf("_") == -1)
                {
                    model.Animations[k].DefaultRotation.X = (float)(Math.PI);
                    model.Animations[k].DefaultRotation.Z = (float)(Math.PI);
                }
                else if (k.EndsWith("_left"))
                {
                    // Left keys get Z = π/2 - 0.2 ≈ 1.3708; X is lowered by π from whatever value
                    // it had instead of being set outright.
                    model.Animations[k].DefaultRotation.Z = (float)(Math.PI / 2 - 0.2);
                    model.Animations[k].DefaultRotation.X -= (float)(Math.PI);
                }
                else if (k.EndsWith("_right"))
                {
                    // Right keys get Z = 3π/2 - 0.2 ≈ 4.5124, the left angle plus π, with the same
                    // change to X.
                    model.Animations[k].DefaultRotation.Z = (float)((Math.PI + (Math.PI / 2)) - 0.2);
                    model.Animations[k].DefaultRotation.X -= (float)(Math.PI);
                }
            }
        }
    }
}

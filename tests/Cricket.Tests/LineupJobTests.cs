using System;
using System.Linq;
using Cricket.Main;
using Cricket.Main.GameObject;
using Cricket.Main.UI;
using CricketHeroesAndroid;
using Utility.Graphics;
using Xunit;

namespace Cricket.Tests
{
    public class LineupJobTests
    {
        /// <summary>Taps the option carrying this text on the screen on top until that screen goes.</summary>
        static bool TapOption<T>(GameRun run, string text) where T : GameState
        {
            return run.Until(() =>
            {
                if (run.Top is T menu && !GameState.AnimatingOut && Game.Modal.Count == 0 && Game.Tutorial.Count == 0)
                {
                    MenuOption o = menu._option?.FirstOrDefault(m => m.Text == text);
                    if (o != null) run.Do($"tap {(o.X1 + o.X2) / 2} {(o.Y1 + o.Y2) / 2}", "wait 400");
                }
                else if (Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                return !(run.Top is T);
            }, 20000);
        }

        /// <summary>A Test quick match, both sides the player's at its first delivery: Back →
        /// MANAGEMENT → FIELD SETTING, a fielder dragged stands where he was dropped once the field
        /// is set; then MANAGEMENT → DECLARE ends the innings and the other side goes in.</summary>
        [Fact]
        public void FielderIsPlacedAndDeclarationEndsTheInnings()
        {
            using var run = new GameRun();
            Assert.True(run.Until(() => run.Top is GameStateTitle));
            Assert.True(run.Until(() => { run.Do("tap 900 500", "wait 400"); return run.Top is GameStateMainMenu; }));
            Assert.True(TapOption<GameStateMainMenu>(run, "MATCH"));
            Assert.True(TapOption<GameStateMatchMenu>(run, "QUICK MATCH"));
            Assert.True(TapOption<GameStateQuickMatch>(run, "TEST MATCH"));
            Assert.True(run.Until(() => { if (run.Top is GameStateShowWeather) run.Do("tap 480 270", "wait 400"); return run.Top is GameStateToss; }));
            GameInstance game = MainActivity.game.instance;
            Assert.Equal(GameInstance.GameMode.Test, game.Mode);
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.CPU;
            Assert.True(run.Until(() => { if (run.Top is GameStateToss) run.Do("tap 275 399", "wait 400"); return !(run.Top is GameStateToss); }), "HEADS");
            Assert.True(run.Until(() =>
            {
                if (run.Top is GameStateVersus || Game.Modal.Count > 0 || Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                return run.Top is GameStateRunUp || run.Top is GameStateChooseDelivery;
            }, 60000));
            // The player takes both sides over and pauses.
            foreach (string team in new[] { game.BattingTeam, game.BowlingTeam })
                TeamManager.Instance.Controls[team] = TeamManager.Control.HumanKeyboard;
            Assert.True(run.Until(() => { if (run.Top is GameStateRunUp || run.Top is GameStateChooseDelivery) run.Do("back", "wait 500");
                else if (Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300"); return run.Top is GameStateGameMenu; }));
            Assert.True(TapOption<GameStateGameMenu>(run, "MANAGEMENT"));
            Assert.True(TapOption<GameStateGameManageMenu>(run, "FIELD SETTING"));
            Assert.True(run.Until(() => run.Top is GameStateFieldEditor));

            // The field drawn as the editor draws it: the pitch's middle at the screen's, the
            // boundary an oval between the headers.
            int h = (OpenGL.INNER_HEIGHT - UIHeader.HEADER_HEIGHT * 2 - 20) / 2, w = (OpenGL.INNER_WIDTH - 20) / 2;
            if ((float)h / w < 9f / 16f) w = (int)(h * 16 / 9f);
            Field field = Field.Instance(game);
            Cricket.Utility.Maths.Vector3D mid = Pitch.Instance(game).Position.Copy();
            mid.X += PitchDescription.PITCH_WIDTH / 2;
            mid.Y += PitchDescription.PITCH_LENGTH / 2;
            Func<Player, (int, int)> screen = p => (OpenGL.INNER_WIDTH / 2 + (int)((p.Position.X - mid.X) / field.BoundaryRadiusW * w),
                OpenGL.INNER_HEIGHT / 2 + (int)((p.Position.Y - mid.Y) / field.BoundaryRadiusH * h));
            // A fielder in the ring is moved to another place in it, on his side of the pitch.
            (int x, int y) target = (OpenGL.INNER_WIDTH / 2 - w * 3 / 10, OpenGL.INNER_HEIGHT / 2 + h / 5);
            Func<Player, int> away = p => Math.Abs(screen(p).Item1 - target.x) + Math.Abs(screen(p).Item2 - target.y);
            Player fielder = game.Fielder.Take(game.Fielders).Where(p => screen(p).Item1 < OpenGL.INNER_WIDTH / 2 - 40 && away(p) > 60).OrderBy(away).First();
            Assert.True(run.Until(() =>
            {
                var (x, y) = screen(fielder);
                if (Math.Abs(x - target.x) <= 3 && Math.Abs(y - target.y) <= 3) return true;
                if (Game.Tutorial.Count > 0) run.Do("tap 900 500", "wait 300");
                else run.Do($"drag {x} {y - 4} {target.x} {target.y}", "wait 300");
                return false;
            }, 20000), "the fielder stands under the finger");
            run.Do("tap 880 24", "wait 400");   // OK sets the field
            Assert.True(run.Until(() => run.Top is GameStateGameManageMenu));
            var (sx, sy) = screen(fielder);
            Assert.InRange(sx, target.x - 3, target.x + 3);
            Assert.InRange(sy, target.y - 3, target.y + 3);
            Assert.Equal(fielder.Position.X, fielder.OriginalPosition.X);   // where he stands for the deliveries to come
            Assert.Equal(fielder.Position.Y, fielder.OriginalPosition.Y);

            string batting = game.BattingTeam;
            InningStatistics first = game.InningStatistics[0];
            Assert.True(TapOption<GameStateGameManageMenu>(run, "DECLARE"));
            Assert.Equal(1, game.InningNumber);
            Assert.Same(first, game.InningStatistics[0]);
            Assert.Equal(batting, game.BowlingTeam);
            Assert.Equal(batting, game.InningStatistics[1].Team2);
            Assert.True(run.Until(() => run.Top is GameStateMatchState));
        }
    }
}

/*
 * Checks with xUnit that State keeps settings and session history across reloads from a fresh
 * temporary data directory, and that values read back from disk are adjusted: a Dpi of 5 returns
 * as 800 and a missing Fov as 103.0. It also checks that without premium only some scenarios are
 * playable.
 */
using System;
using System.IO;
using Crimson.Aim.App;
using Crimson.Aim.Core;
using Crimson.Kit;
using Xunit;

namespace Crimson.Aim.Tests
{
    public class StateTests
    {
        [Fact]
        public void SavesAndLoadsSettingsAndHistory()
        {
            // A unique directory per run keeps this test from reading data left by earlier runs.
            Host.DataDir = Path.Combine(Path.GetTempPath(), "crimson-state-" + Guid.NewGuid());
            State.Load();
            Assert.Empty(State.History.Sessions);
            State.Settings.Game = "cs2";
            State.Settings.Sensitivity = 1.25;
            State.Settings.Crosshair.Color = "#FFFFFF";
            State.History.Add(new SessionResult { Scenario = "strafe", Score = 4321, When = "2026-06-01T10:00:00", Seconds = 60 });
            State.SaveSettings();
            State.SaveHistory();

            // Reloading lets the asserts below see what was written to disk.
            State.Load();
            Assert.Equal(("cs2", 1.25, "#FFFFFF"), (State.Settings.Game, State.Settings.Sensitivity, State.Settings.Crosshair.Color));
            Assert.Equal(4321, State.History.Best("strafe").Score);

            // What is read back goes through Repair.
            File.WriteAllText(Path.Combine(Host.DataDir, "settings.json"), "{\"Dpi\":5,\"Game\":\"valorant\"}");
            State.Load();
            Assert.Equal((800, 103.0, "valorant"), (State.Settings.Dpi, State.Settings.Fov, State.Settings.Game));
        }

        [Fact]
        public void OnlyFreeScenariosArePlayableWithoutPremium()
        {
            // This test neither sets Host.DataDir nor calls Load, so it relies on State's current
            // values.
            Assert.False(State.Premium);
            Assert.True(State.CanPlay("gridshot"));
            Assert.True(State.CanPlay("strafe"));
            Assert.False(State.CanPlay("grid7"));
            Assert.False(State.CanPlay("spidershot"));
        }
    }
}

/*
 * Checks how the app starts and a few shared helpers: the connection error shown without a server
 * and how back, Ayrıl and Tekrar dene treat it, sleep and wake reaching ApplicationManager, the
 * disk-full notice, preference defaults, and the StringArray and IsNull extensions. The tests that
 * look at state inside the app run the phone in this process; the others start an AppRun with or
 * without a server.
 */
using System;
using System.Collections.Generic;
using Brarito.Device;
using Brarito.Server;
using Brarito.Services.Database;
using Brarito.Shared;
using Xamarin.Essentials;
using Xunit;

namespace Brarito.Tests
{
    [Collection("UI")]
    public class StartTests
    {
        [Fact]
        public void WithoutServerTheStartEndsInTheConnectionErrorThatBackCannotCloseAndLeaveEnds()
        {
            using var run = new AppRun(withServer: false);
            Assert.Contains("Bağlantı hatası", run.Screen);

            run.Do("back");
            // Back leaves the error screen in place.
            Assert.Contains("Bağlantı hatası", run.Screen);

            run.Do("tap Ayrıl");
            Assert.True(run.Terminated);
        }

        [Fact]
        public void TryAgainAsksTheServerAgain()
        {
            using var run = new AppRun(withServer: false);
            Assert.Contains("Bağlantı hatası", run.Screen);

            // A server started after the error, with its address written to the ServerAddress
            // preference, is found by Tekrar dene without restarting the app.
            using var server = ServerApp.Start();
            run.SetPreference("ServerAddress", server.Address);
            var screen = run.Do("tap Tekrar dene");

            Assert.DoesNotContain("Bağlantı hatası", screen);
            Assert.Contains("Gökyüzü Muhafızları", screen);
        }

        // Both look inside the app, so the phone runs in this process.
        [Fact]
        public void SleepAndWakeReachTheApplicationManager()
        {
            using var phone = AppRun.StartInProcess();
            phone.Do("sleep");
            Assert.False(ApplicationManager.IsApplicationAwake);
            phone.Do("wake");
            Assert.True(ApplicationManager.IsApplicationAwake);
        }

        [Fact]
        public void DiskFullIsShownOnce()
        {
            using var phone = AppRun.StartInProcess();
            // A "database or disk is full" message shows Disk dolu, which Anladım closes; a later
            // disk exception must not show it again.
            ExceptionCatch.Execute(new Exception("database or disk is full"));
            Assert.Contains("Disk dolu", phone.Do("screen"));
            Assert.DoesNotContain("Disk dolu", phone.Do("tap Anladım"));

            ExceptionCatch.Execute(new Exception("Disk I/O error"));
            Assert.DoesNotContain("Disk dolu", phone.Do("screen"));
        }

        [Fact]
        public void PreferenceDefaultsAreWrittenOnlyWhenMissing()
        {
            // IsAutoMark, set to False before start, stays False, while IsAskContinue, left unset,
            // gets its default of True.
            using var run = new AppRun(beforeStart: r => r.SetPreference("IsAutoMark", "False"));
            Assert.Equal("False", run.GetPreference("IsAutoMark"));
            Assert.Equal("True", run.GetPreference("IsAskContinue"));
        }

        [Fact]
        public void StringArraySplitsOnlyOutsideJson()
        {
            // The commas inside the JSON string and inside its array don't split; only the one
            // after the closing brace does, giving parts 0 and 1.
            var answer = "{\"Table\":[{\"A\":\"x,y\",\"B\":[1,2]}]},12";
            Assert.Equal("{\"Table\":[{\"A\":\"x,y\",\"B\":[1,2]}]}", answer.StringArray(",", 0));
            Assert.Equal("12", answer.StringArray(",", 1));
        }

        [Fact]
        public void IsNullCoversNullEmptyTextAndEmptyLists()
        {
            Assert.True(ExtensionManager.IsNull(null));
            Assert.True("".IsNull());
            Assert.True(new List<int>().IsNull());
            Assert.False(new List<int> { 1 }.IsNull());
            // A single space counts as content, so IsNull does not trim.
            Assert.False(" ".IsNull());
        }
    }
}

/*
 * Runs the schedule and login stores against a throwaway data folder, which every test points
 * ScheduleStore.DataFolder at. Schedule tests build items through a helper that runs Normalize
 * with a two-entry rate table. They then check saved round trips, rate lookup, shift text,
 * reminder notes and payment state. The login test checks that the first Login creates the account
 * and that later logins must match it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace LichCoiThiApp.Tests
{
    // One class, so the tests that share ScheduleStore.DataFolder never run at once.
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named folder for each instance; xUnit builds a new instance for each test,
        /// so no test sees another's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lct-" + Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, long> rates = new Dictionary<string, long>
        {
            { "THI OFFLINE KTHP", 100 },
            { "THI ONLINE KTHP", 50 }
        };

        public CoreTests()
        {
            ScheduleStore.DataFolder = folder;
        }

        public void Dispose()
        {
            // The delete is recursive because tests write files such as auth.json inside the
            // folder.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// Normalize fills ratePerShift from the table and totalAmount from the shift count, so
        /// callers can assert money straight away.
        /// </summary>
        private ExamScheduleItem Item(string examType, params ShiftItem[] shifts)
        {
            var item = new ExamScheduleItem { date = "2026-12-14", examType = examType, examMode = "", shifts = shifts.ToList() };
            item.Normalize(rates);
            return item;
        }

        [Fact]
        public void SavedScheduleComesBackAfterRestart()
        {
            var root = ScheduleStore.Load();
            Assert.Empty(root.items);
            root.examRates = rates;
            // Two shifts at rate 100 give the total of 200 checked below; the third constructor
            // argument is the name shown for the unrecognised campus "x".
            var item = Item("THI OFFLINE KTHP", new ShiftItem(1, "B"), new ShiftItem(3, "x", "Trường Y"));
            item.note = "Mang CCCD";
            item.MarkPaid(true, "14/12/2026 10:00");
            root.items.Add(item);
            ScheduleStore.Save(root);

            // Load reads again from disk, and Single proves that exactly one item survived Save.
            var back = ScheduleStore.Load().items.Single();
            Assert.Equal("Cơ sở B: Ca 1  |  Cơ sở Khác (Trường Y): Ca 3", back.GetCampusGroupSummary());
            Assert.Equal("Mang CCCD", back.note);
            Assert.Equal(100, back.ratePerShift);
            Assert.Equal(200, back.totalAmount);
            Assert.Equal("✔ PAID (14/12/2026 10:00)", back.GetPaidStatusDisplay());
        }

        [Fact]
        public void RateComesFromTableByTypeThenModeAndManualRateIsKept()
        {
            // Type lookup ignores case and surrounding spaces.
            Assert.Equal(50, Item(" thi online kthp ", new ShiftItem(1, "B")).ratePerShift);
            // A type missing from the table resolves through its ONLINE mode to 50, while "Coi
            // thi" resolves to the offline 100.
            Assert.Equal(50, Item("THI ONLINE GIỮA KỲ", new ShiftItem(1, "B")).ratePerShift);
            Assert.Equal(100, Item("Coi thi", new ShiftItem(1, "B")).ratePerShift);
            // When the table has no ONLINE entry, the mode fallback yields 0 rather than throwing.
            Assert.Equal(0, ScheduleStore.ResolveRateForExamType("THI ONLINE X", "ONLINE",
                new Dictionary<string, long> { { "THI OFFLINE KTHP", 100 } }));

            // A preset nonzero rate survives Normalize: 300 per shift times 2 shifts gives 600.
            var manual = new ExamScheduleItem { examType = "THI OFFLINE KTHP", ratePerShift = 300,
                shifts = { new ShiftItem(1, "B"), new ShiftItem(2, "N") } };
            manual.Normalize(rates);
            Assert.Equal(300, manual.ratePerShift);
            Assert.Equal(600, manual.totalAmount);
        }

        [Fact]
        public void ShiftsTextAndReminderShowGatheringTimeAndCampusByMode()
        {
            var offline = Item("THI OFFLINE KTHP", new ShiftItem(2, "N"));
            var online = Item("THI ONLINE KTHP", new ShiftItem(2, "N"));
            string time = ScheduleStore.GetShiftTapTrungTime(2, "OFFLINE", "");
            // The same shift gets a different gathering time when the exam type implies ONLINE.
            Assert.NotEqual(time, ScheduleStore.GetShiftTapTrungTime(2, "", "THI ONLINE KTHP"));
            Assert.Equal("Ca 2 [" + time + "] (CS N)", offline.GetShiftsListText());
            Assert.NotEqual(offline.GetShiftsListText(), online.GetShiftsListText());
            // Shift 7 has no gathering time, and Normalize also removes shift 7 in the next test.
            Assert.Equal("", ScheduleStore.GetShiftTapTrungTime(7, "OFFLINE", ""));

            offline.note = "Phòng A1";
            string note = offline.GetCbctReminderNote();
            Assert.Contains("Thứ 2, 14/12/2026", note);
            Assert.Contains("THI OFFLINE KTHP", note);
            Assert.Contains("Ca 2: tập trung " + time + " tại Cơ sở N", note);
            Assert.Contains("Phòng A1", note);
        }

        [Fact]
        public void NormalizeCleansShiftsAndSettlesModeAndPaidTime()
        {
            // The null entry and shift 7 are removed, the later shift 3 replaces the earlier one,
            // and the rest are sorted, which leaves 1B 3N.
            var item = Item("THI ONLINE KTHP", new ShiftItem(3, "B"), null, new ShiftItem(7, "B"),
                new ShiftItem(1, "B"), new ShiftItem(3, "N"));
            Assert.Equal("1B 3N", string.Join(" ", item.shifts.Select(s => s.shift + s.campus)));
            Assert.Equal(2, item.shiftCount);
            Assert.Equal("ONLINE", item.examMode);

            item.examType = "Coi thi";
            // An unknown mode, with a type that lacks ONLINE, settles to OFFLINE.
            item.examMode = "weird";
            item.isPaid = true;
            // When an item is marked paid but has an empty time, Normalize stamps a time.
            item.paidTime = "";
            item.Normalize(rates);
            Assert.Equal("OFFLINE", item.examMode);
            Assert.NotEqual("", item.paidTime);

            item.MarkPaid(false);
            Assert.Equal("", item.paidTime);
            Assert.Equal("⏳ Chưa TT", item.GetPaidStatusDisplay());
        }

        [Fact]
        public void FirstLoginCreatesAccountThenLoginMustMatchUntilLogout()
        {
            Assert.False(AuthStore.IsLoggedIn());
            Assert.True(AuthStore.Login("cbct", "mk123"));
            Assert.True(AuthStore.IsLoggedIn());
            // The password must not appear as plain text in the stored account file.
            Assert.DoesNotContain("mk123", File.ReadAllText(Path.Combine(folder, "auth.json")));

            AuthStore.Logout();
            Assert.False(AuthStore.IsLoggedIn());
            // After logout, a wrong password and a different user both fail and leave the session
            // logged out.
            Assert.False(AuthStore.Login("cbct", "sai"));
            Assert.False(AuthStore.Login("khac", "mk123"));
            Assert.False(AuthStore.IsLoggedIn());
            Assert.True(AuthStore.Login("cbct", "mk123"));
            Assert.True(AuthStore.IsLoggedIn());
        }
    }
}

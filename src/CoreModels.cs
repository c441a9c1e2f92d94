/*
 * Keeps a list of dated exam entries, each with shift numbers 1–6 and campuses, works out pay from
 * a per-exam-type rate table, tracks paid status, and builds display and reminder text. Data is
 * stored as JSON under a per-user folder. ScheduleStore.Load reads schedule.json, fills in a
 * missing rate table or item list, and runs Normalize on every item against that table.
 * ExamScheduleItem calls ScheduleStore's static helpers for rates and gathering times. AuthStore
 * uses the same JSON read and write helpers to keep a single local account in auth.json.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace LichCoiThiApp
{
    /// <summary>
    /// Only the three-argument constructor trims and upper-cases campus. Values set through
    /// properties, as the JSON reader does, are compared as stored, so a stored "b" is shown as a
    /// custom campus.
    /// </summary>
    public class ShiftItem
    {
        public int shift { get; set; } = 1;
        public string campus { get; set; } = "B";
        public string customCampus { get; set; } = "";

        public ShiftItem() { }
        public ShiftItem(int shiftNumber, string campusType, string custom = "")
        {
            shift = shiftNumber;
            // A blank campus becomes "B". For example, " n " becomes "N".
            campus = string.IsNullOrWhiteSpace(campusType) ? "B" : campusType.Trim().ToUpperInvariant();
            customCampus = custom ?? "";
        }

        public ShiftItem Clone()
        {
            // Goes through the constructor, so the copy's campus is normalized again and the copy
            // shares no state with this item.
            return new ShiftItem(shift, campus, customCampus);
        }

        public string GetCampusDisplayShort()
        {
            if (campus == "B") return "CS B";
            if (campus == "N") return "CS N";
            // Any campus other than "B" or "N" counts as custom. If the custom text is blank, the
            // generic label is returned.
            if (!string.IsNullOrWhiteSpace(customCampus)) return "Khác: " + customCampus.Trim();
            return "CS Khác";
        }

        public string GetCampusDisplayFull()
        {
            if (campus == "B") return "Cơ sở B";
            if (campus == "N") return "Cơ sở N";
            if (!string.IsNullOrWhiteSpace(customCampus)) return "Cơ sở Khác (" + customCampus.Trim() + ")";
            return "Cơ sở Khác";
        }

        public string GetBadgeText()
        {
            if (campus == "B") return string.Format("Ca {0} • B", shift);
            if (campus == "N") return string.Format("Ca {0} • N", shift);
            string custom = string.IsNullOrWhiteSpace(customCampus) ? "Khác" : customCampus.Trim();
            // Names longer than 14 characters keep their first 12 characters plus "..". A
            // 15-character name becomes 14 characters, and a name of exactly 14 characters is kept
            // whole.
            if (custom.Length > 14) custom = custom.Substring(0, 12) + "..";
            return string.Format("Ca {0} • {1}", shift, custom);
        }
    }

    public class ExamScheduleItem
    {
        public string id { get; set; } = Guid.NewGuid().ToString("N");
        public string date { get; set; } = DateTime.Today.ToString("yyyy-MM-dd");
        public string examMode { get; set; } = "OFFLINE";
        public string examType { get; set; } = "THI OFFLINE KTHP";
        public List<ShiftItem> shifts { get; set; } = new List<ShiftItem>();
        /// <summary>
        /// shiftCount is set only by Normalize, and totalAmount is recomputed from it. Editing
        /// shifts directly leaves both stale until Normalize runs again.
        /// </summary>
        public int shiftCount { get; set; }
        public string note { get; set; } = "";
        public long ratePerShift { get; set; }
        public long totalAmount { get; set; }
        public bool isPaid { get; set; }
        public string paidTime { get; set; } = "";
        public string updatedAt { get; set; } = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

        /// <summary>
        /// The steps run in a fixed order: shifts first, because the total uses shiftCount; then
        /// mode, because the fallback rate lookup reads it; then rate and total.
        /// </summary>
        public void Normalize(Dictionary<string, long> examRates = null)
        {
            if (shifts == null) shifts = new List<ShiftItem>();
            // Drops null and out-of-range shifts, keeps the last entry for a repeated number, and
            // sorts. For example, [3(B), 1, 3(N), 7] becomes [1, 3(N)], so shiftCount is 2.
            shifts = shifts
                .Where(s => s != null && s.shift >= 1 && s.shift <= 6)
                .GroupBy(s => s.shift)
                .Select(g => g.Last())
                .OrderBy(s => s.shift)
                .ToList();
            shiftCount = shifts.Count;

            if (examType == null) examType = "";
            // A blank mode is taken from the exam type. Any other value that is not "ONLINE"
            // becomes "OFFLINE".
            if (string.IsNullOrWhiteSpace(examMode))
                examMode = examType.IndexOf("ONLINE", StringComparison.OrdinalIgnoreCase) >= 0 ? "ONLINE" : "OFFLINE";
            else
                examMode = examMode.Trim().ToUpperInvariant() == "ONLINE" ? "ONLINE" : "OFFLINE";

            // The exam type wins over the stored mode. Mode "ONLINE" with type "THI OFFLINE KTHP"
            // ends up as "OFFLINE".
            if (examType.IndexOf("ONLINE", StringComparison.OrdinalIgnoreCase) >= 0)
                examMode = "ONLINE";
            else if (examType.IndexOf("OFFLINE", StringComparison.OrdinalIgnoreCase) >= 0)
                examMode = "OFFLINE";

            var rates = examRates ?? ScheduleStore.GetDefaultExamRates();
            // A positive stored rate is kept even if the table has changed. If no table key
            // matches, the rate and total stay 0.
            if (ratePerShift <= 0)
                ratePerShift = ScheduleStore.ResolveRateForExamType(examType, examMode, rates);

            // For example, 3 shifts at 200000 give 600000. ratePerShift is long, so the product
            // does not overflow int.
            totalAmount = shiftCount * ratePerShift;

            if (note == null) note = "";
            if (paidTime == null) paidTime = "";
            // Paid without a time gets the current time. Unpaid always clears the time.
            if (isPaid && string.IsNullOrWhiteSpace(paidTime))
                paidTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            if (!isPaid) paidTime = "";
            if (string.IsNullOrWhiteSpace(id)) id = Guid.NewGuid().ToString("N");
            if (string.IsNullOrWhiteSpace(updatedAt)) updatedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Does not recount shifts, so after editing shifts call Normalize first. It does not touch
        /// updatedAt.
        /// </summary>
        public void RecalculateAmount(Dictionary<string, long> examRates, bool overwriteRateFromTable = false)
        {
            var rates = examRates ?? ScheduleStore.GetDefaultExamRates();
            if (overwriteRateFromTable || ratePerShift <= 0)
                ratePerShift = ScheduleStore.ResolveRateForExamType(examType, examMode, rates);
            totalAmount = shiftCount * ratePerShift;
        }

        /// <summary>
        /// A supplied paid time is stored as given, with no format check. Every call stamps
        /// updatedAt.
        /// </summary>
        public void MarkPaid(bool paid, string customPaidTime = null)
        {
            isPaid = paid;
            if (paid)
                paidTime = !string.IsNullOrWhiteSpace(customPaidTime) ? customPaidTime : DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            else
                paidTime = "";
            updatedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Tries the stored yyyy-MM-dd form, then a culture-dependent parse. An unreadable date
        /// falls back to today instead of failing.
        /// </summary>
        public DateTime GetParsedDate()
        {
            DateTime parsed;
            if (DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                return parsed.Date;
            if (DateTime.TryParse(date, out parsed))
                return parsed.Date;
            return DateTime.Today;
        }

        public string GetDisplayDate()
        {
            return GetParsedDate().ToString("dd/MM/yyyy");
        }

        public static string FormatDayOfWeek(DateTime dt)
        {
            switch (dt.DayOfWeek)
            {
                case DayOfWeek.Monday: return "Thứ 2";
                case DayOfWeek.Tuesday: return "Thứ 3";
                case DayOfWeek.Wednesday: return "Thứ 4";
                case DayOfWeek.Thursday: return "Thứ 5";
                case DayOfWeek.Friday: return "Thứ 6";
                case DayOfWeek.Saturday: return "Thứ 7";
                case DayOfWeek.Sunday: return "Chủ Nhật";
                default: return "";
            }
        }

        public string GetDayOfWeekText()
        {
            return FormatDayOfWeek(GetParsedDate());
        }

        /// <summary>
        /// Offline shift 1 at campus B reads "Ca 1 [06:45] (CS B)". The brackets are left out when
        /// no gathering time is found.
        /// </summary>
        public string GetShiftsListText()
        {
            if (shifts == null || shifts.Count == 0) return "(Chưa chọn ca)";
            return string.Join(", ", shifts
                .OrderBy(s => s.shift)
                .Select(s =>
                {
                    string tapTrungTime = ScheduleStore.GetShiftTapTrungTime(s.shift, examMode, examType);
                    string timeDisplay = string.IsNullOrEmpty(tapTrungTime) ? "" : " [" + tapTrungTime + "]";
                    return string.Format("Ca {0}{1} ({2})", s.shift, timeDisplay, s.GetCampusDisplayShort());
                }));
        }

        public string GetCbctReminderNote()
        {
            return ScheduleStore.GetCbctReminderNote(this);
        }

        /// <summary>
        /// Groups in shift order, and LINQ keeps first-appearance order. Shifts 1 B, 2 N, 3 B give
        /// "Cơ sở B: Ca 1, 3  |  Cơ sở N: Ca 2".
        /// </summary>
        public string GetCampusGroupSummary()
        {
            if (shifts == null || shifts.Count == 0) return "-";
            var groups = shifts.OrderBy(s => s.shift)
                .GroupBy(s => s.GetCampusDisplayFull())
                .Select(g => g.Key + ": Ca " + string.Join(", ", g.Select(x => x.shift)));
            return string.Join("  |  ", groups);
        }

        public string GetPaidStatusDisplay()
        {
            if (!isPaid) return "⏳ Chưa TT";
            if (!string.IsNullOrWhiteSpace(paidTime))
                return "✔ PAID (" + paidTime + ")";
            return "✔ PAID";
        }
    }

    /// <summary>
    /// Only holds values; hours and minutes are not range-checked here. The JSON reader creates the
    /// object with its default constructor, so keys missing from the file keep these defaults.
    /// </summary>
    public class ReminderSettings
    {
        public bool autoStartWindows { get; set; }
        public bool remindDayBefore { get; set; } = true;
        public int dayBeforeHour { get; set; } = 19;
        public int dayBeforeMinute { get; set; } = 30;
        public bool remindOnExamDay { get; set; } = true;
        public int examDayHour { get; set; } = 6;
        public int examDayMinute { get; set; } = 30;
        public bool popupOnStartup { get; set; } = true;
        public bool playSound { get; set; } = true;
        public int lanPort { get; set; } = 18585;
        public bool telegramEnabled { get; set; } = true;
        public string telegramBotToken { get; set; } = "YOUR_TELEGRAM_BOT_TOKEN";
        public string telegramChatId { get; set; } = "YOUR_TELEGRAM_CHAT_ID";
        public int telegramHoursBefore { get; set; } = 12;
        public string telegramAnchorMode { get; set; } = "shift_time";
        public bool telegramRemindMorning { get; set; } = true;
    }

    public class ScheduleRootData
    {
        /// <summary>
        /// Load writes this value but never checks it.
        /// </summary>
        public int version { get; set; } = 3;
        public string updatedAt { get; set; } = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        public ReminderSettings reminderSettings { get; set; } = new ReminderSettings();
        /// <summary>
        /// Each new root gets its own dictionary, because GetDefaultExamRates builds a new one on
        /// every call.
        /// </summary>
        public Dictionary<string, long> examRates { get; set; } = ScheduleStore.GetDefaultExamRates();
        public List<ExamScheduleItem> items { get; set; } = new List<ExamScheduleItem>();
    }

    public static class ScheduleStore
    {
        /// <summary>
        /// Read on every file access, so changing it moves both the schedule file and the account
        /// file.
        /// </summary>
        public static string DataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LichCoiThiApp");

        // Gathering times of Ca 1–6, one table per exam mode.
        private static readonly string[] OfflineTapTrung = { "06:45", "08:45", "12:45", "14:45", "16:45", "18:45" };
        private static readonly string[] OnlineTapTrung = { "07:00", "09:00", "13:00", "15:00", "17:00", "19:00" };

        public static Dictionary<string, long> GetDefaultExamRates()
        {
            return new Dictionary<string, long>
            {
                { "THI OFFLINE KTHP", 200000 },
                { "THI ONLINE KTHP", 150000 }
            };
        }

        // A blank mode is read from the exam type, as Normalize does.
        private static string ModeOf(string examMode, string examType)
        {
            // The mode text is used when present, otherwise the exam type. A blank mode with type
            // "THI ONLINE KTHP" gives "ONLINE", and any text without "ONLINE" gives "OFFLINE".
            string text = string.IsNullOrWhiteSpace(examMode) ? examType ?? "" : examMode;
            return text.IndexOf("ONLINE", StringComparison.OrdinalIgnoreCase) >= 0 ? "ONLINE" : "OFFLINE";
        }

        /// <summary>
        /// First looks for a key equal to the trimmed type, ignoring case. Failing that, it takes
        /// the first key, in enumeration order, that contains the mode word, and otherwise returns
        /// 0. For example, "Thi online giữa kỳ" matches no key, resolves to mode ONLINE, and gets
        /// 150000 from "THI ONLINE KTHP".
        /// </summary>
        public static long ResolveRateForExamType(string examType, string examMode, Dictionary<string, long> rates)
        {
            string type = (examType ?? "").Trim();
            foreach (var pair in rates)
                if (string.Equals(pair.Key.Trim(), type, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;

            string mode = ModeOf(examMode, examType);
            foreach (var pair in rates)
                if (pair.Key.IndexOf(mode, StringComparison.OrdinalIgnoreCase) >= 0)
                    return pair.Value;
            return 0;
        }

        public static string GetShiftTapTrungTime(int shift, string examMode, string examType)
        {
            if (shift < 1 || shift > 6) return "";
            // Shifts 1–6 map to indexes 0–5. Offline shift 3 gives "12:45", and online shift 3
            // gives "13:00".
            return (ModeOf(examMode, examType) == "ONLINE" ? OnlineTapTrung : OfflineTapTrung)[shift - 1];
        }

        public static string GetCbctReminderNote(ExamScheduleItem item)
        {
            var sb = new StringBuilder();
            sb.AppendLine("NHẮC LỊCH COI THI: " + item.GetDayOfWeekText() + ", " + item.GetDisplayDate());
            sb.AppendLine("Loại thi: " + item.examType);
            // A null shift list prints no shift lines. The final TrimEnd drops the trailing line
            // break.
            foreach (var s in (item.shifts ?? new List<ShiftItem>()).OrderBy(x => x.shift))
                sb.AppendLine(string.Format("- Ca {0}: tập trung {1} tại {2}", s.shift,
                    GetShiftTapTrungTime(s.shift, item.examMode, item.examType), s.GetCampusDisplayFull()));
            if (!string.IsNullOrWhiteSpace(item.note))
                sb.AppendLine("Ghi chú: " + item.note.Trim());
            return sb.ToString().TrimEnd();
        }

        public static ScheduleRootData Load()
        {
            // A missing file gives a fresh root with default rates. Load never writes anything
            // back.
            var root = ReadJson<ScheduleRootData>("schedule.json") ?? new ScheduleRootData();
            if (root.examRates == null) root.examRates = GetDefaultExamRates();
            if (root.items == null) root.items = new List<ExamScheduleItem>();
            // Each item is checked against this file's own rate table, and only a missing rate is
            // filled in.
            foreach (var item in root.items) item.Normalize(root.examRates);
            return root;
        }

        public static void Save(ScheduleRootData root)
        {
            // Writes the root as given, without normalizing, and replaces the whole file.
            WriteJson("schedule.json", root);
        }

        // A missing file reads as null.
        internal static T ReadJson<T>(string fileName) where T : class
        {
            string path = Path.Combine(DataFolder, fileName);
            // A malformed file is not caught here; the deserializer's exception reaches the
            // caller.
            return File.Exists(path) ? new JavaScriptSerializer().Deserialize<T>(File.ReadAllText(path, Encoding.UTF8)) : null;
        }

        internal static void WriteJson(string fileName, object value)
        {
            // Creates the folder before the first write. This does nothing if the folder already
            // exists.
            Directory.CreateDirectory(DataFolder);
            File.WriteAllText(Path.Combine(DataFolder, fileName), new JavaScriptSerializer().Serialize(value), Encoding.UTF8);
        }
    }

    public class AuthAccount
    {
        public string username { get; set; } = "";
        public string passwordHash { get; set; } = "";
        /// <summary>
        /// Stored in the file, so a login survives restarts.
        /// </summary>
        public bool loggedIn { get; set; }
    }

    // One local account beside the schedule; the kept login lasts until Logout.
    public static class AuthStore
    {
        private const string AuthFile = "auth.json";

        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters.
        /// </summary>
        private static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }

        public static bool IsLoggedIn()
        {
            // Reads the file on every call. No file means not logged in.
            var account = ScheduleStore.ReadJson<AuthAccount>(AuthFile);
            return account != null && account.loggedIn;
        }

        // With no account yet, the first login creates it.
        public static bool Login(string username, string password)
        {
            // With no file, the account is built from the given credentials. The check below then
            // passes, and the first save creates it with loggedIn set.
            var account = ScheduleStore.ReadJson<AuthAccount>(AuthFile)
                          ?? new AuthAccount { username = username.Trim(), passwordHash = Hash(password) };
            // The username is trimmed but compared case-sensitively. The password is hashed
            // exactly as typed.
            if (account.username != username.Trim() || account.passwordHash != Hash(password)) return false;
            account.loggedIn = true;
            ScheduleStore.WriteJson(AuthFile, account);
            return true;
        }

        public static void Logout()
        {
            var account = ScheduleStore.ReadJson<AuthAccount>(AuthFile);
            if (account == null) return;
            account.loggedIn = false;
            ScheduleStore.WriteJson(AuthFile, account);
        }
    }
}

/*
 * Checks DeviceManipulator against the file-backed zkemkeeper class: each test writes a terminal
 * file, connects, runs one operation and compares its rows, flattened to strings, with the
 * expected ones. Terminal points ZKEM_DEVICES at a new temp folder once per process, and every
 * test uses its own terminal name, so no two tests read or change the same terminal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using _lormeVo;
using Xunit;

// A test terminal for the stand-in: each test writes its own <name>_4370.txt into one temp folder
static class Terminal
{
    internal static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zkem-" + Guid.NewGuid())).FullName;

    internal const string Sample = @"INFO|Ver 6.60|Vendor|6.3.1|SN1|00:17:61:00:00:01
USER|1|An|123|14|1
USER|2|Binh||0|1
USER|3|Chi||0|1
TMP|1|0|1|T10
TMP|1|6|1|T16
TMP|2|0|1|T20
LOG|1|2026-12-01 07:55:00|1|0|0
LOG|1|2026-12-01 17:05:00|1|1|0
LOG|1|2026-12-02 22:00:00|1|0|0
LOG|1|2026-12-03 03:00:00|1|1|0
LOG|2|2026-12-01 08:00:00|1|0|0
LOG|2|2026-12-01 12:00:00|1|1|0
LOG|2|2026-12-01 13:00:00|1|0|0
LOG|2|2026-12-05 08:00:00|1|0|0";

    static Terminal()
    {
        // The field initializer runs before this body, so the folder exists before ZKEM_DEVICES
        // names it.
        Environment.SetEnvironmentVariable("ZKEM_DEVICES", Folder);
    }

    /// <summary>
    /// The name is passed as the IP address, so Connect_Net(name, 4370) opens name_4370.txt, which
    /// is rewritten on every call.
    /// </summary>
    internal static ZkemClient Connect(string name, string text = Sample)
    {
        File.WriteAllText(Path.Combine(Folder, name + "_4370.txt"), text);
        var client = new ZkemClient();
        Assert.True(client.Connect_Net(name, 4370));
        return client;
    }
}

public class DeviceManipulatorTests
{
    readonly DeviceManipulator manipulator = new DeviceManipulator();
    readonly DateTime from = new DateTime(2026, 12, 1), to = new DateTime(2026, 12, 3);

    [Fact]
    public void LogPairsInAndOutPerWorkDayFromFiveInTheMorning()
    {
        var client = Terminal.Connect("log");
        var logs = manipulator.GetLogData(client, 1, from, to);
        // The 03:00 punch of 12-03 closes the 22:00 pair dated 12-02, and the 12-05 punch lies
        // after to, so it is left out.
        Assert.Equal(new[] { "1 1 An 2026-12-01 2026-12-01 07:55:00 2026-12-01 17:05:00", "2 1 An 2026-12-02 2026-12-02 22:00:00 2026-12-03 03:00:00",
            "3 2 Binh 2026-12-01 2026-12-01 08:00:00 2026-12-01 12:00:00", "4 2 Binh 2026-12-01 2026-12-01 13:00:00 " },
            logs.Select(l => $"{l.STT} {l.MaNhanVien} {l.TenNhanVien} {l.NgayCC} {l.VAO} {l.RA}"));
        // Hours per pair: 07:55 to 17:05 is 9 h 10 min, about 9.17; 22:00 to 03:00 the next day is
        // 5; 08:00 to 12:00 is 4; 13:00 without an out punch is 0.
        Assert.Equal(new[] { 9.17, 5, 4, 0 }, logs.Select(l => l.Time));
        Assert.Equal(new[] { 2, 2 }, manipulator.GetLogData(client, 1, from, to, "binh").Select(l => l.MaNhanVien));
        Assert.Equal(new[] { 1 }, manipulator.GetLogData(client, 1, from, from, "1").Select(l => l.MaNhanVien));
    }

    [Fact]
    public void ReportCountsOneRowPerEmployeeAndWorkDayOverTheThreshold()
    {
        var client = Terminal.Connect("report");
        // With the default threshold only the 9.17-hour day counts, while the 5- and 4-hour days
        // give 0; with threshold 4 in the next call, An's 5-hour day counts too.
        Assert.Equal(new[] { "1 1 2026-12-01 1", "2 1 2026-12-02 0", "3 2 2026-12-01 0" },
            manipulator.GenerateReport(client, 1, from, to).Select(r => $"{r.STT} {r.MaNhanVien} {r.Ngay} {r.Cong}"));
        Assert.Equal(new[] { "1 An 2026-12-01 1", "1 An 2026-12-02 1" },
            manipulator.GenerateReport(client, 1, from, to, 4, "an").Select(r => $"{r.MaNhanVien} {r.TenNhanVien} {r.Ngay} {r.Cong}"));
    }

    static string[] Describe(IEnumerable<UserInfo> users)
    {
        return users.Select(u => $"{u.MaNhanVien} {u.TenNhanVien} {u.FingerIndex} {u.TmpData} {u.iFlag} {u.Privelage} {u.Password} {u.Enabled}").ToArray();
    }

    [Fact]
    public void UsersComeWithEachOfTheirTemplates()
    {
        var client = Terminal.Connect("users");
        Assert.Equal(new[] { "1 An 0 T10 1 14 123 True", "1 An 6 T16 1 14 123 True", "2 Binh 0 T20 1 0  True" },
            Describe(manipulator.GetAllUserInfo(client, 1)));
        // User 3 has no finger 0 template
        Assert.True(Task.Run(() => manipulator.GetGeneratLog(client, 1, "3")).Wait(5000));
    }

    [Fact]
    public void UserIdsAreReadFromTheStartAfterAnotherUserRead()
    {
        var client = Terminal.Connect("ids");
        manipulator.GetAllUserInfo(client, 1);
        // The file-backed class shares one user cursor between SSR_GetAllUserInfo and
        // GetAllUserID, and only ReadAllUserID rewinds it, so all three ids come back only if the
        // read starts over.
        Assert.Equal(new[] { "1 14 1", "2 0 1", "3 0 1" },
            manipulator.GetAllUserID(client, 1).Select(u => $"{u.EnrollNumber} {u.Privelage} {u.Enabled}"));
    }

    [Fact]
    public void UploadCopiesUsersAndTemplatesToAnotherTerminal()
    {
        var users = manipulator.GetAllUserInfo(Terminal.Connect("upload-a"), 1).ToList();
        var other = Terminal.Connect("upload-b", "INFO|Ver 6.60|Vendor|6.3.1|SN2|00:17:61:00:00:02");
        Assert.True(manipulator.UploadFTPTemplate(other, 1, users));
        // upload-b starts with no users or templates, so equal descriptions mean every user and
        // template was copied.
        Assert.Equal(Describe(users), Describe(manipulator.GetAllUserInfo(other, 1)));
    }

    [Fact]
    public void AddUserNeedsAnEnrollNumber()
    {
        var client = Terminal.Connect("add");
        Assert.True(manipulator.PushUserDataToDevice(client, 1, "9"));
        Assert.False(manipulator.PushUserDataToDevice(client, 1, ""));
        // New rows are appended, so user 9 comes last; the empty enroll number is refused by
        // SSR_SetUserInfo.
        Assert.Equal("9 1", manipulator.GetAllUserID(client, 1).Select(u => $"{u.EnrollNumber} {u.Privelage}").Last());
    }

    [Fact]
    public void ClearsRemoveOnlyTheirKindAndAnUnknownKindGivesTheErrorCode()
    {
        var client = Terminal.Connect("clear");
        // 3 is not a clear kind the terminal accepts, so the call reports error code -2.
        Assert.Equal(-2, manipulator.ClearData(client, 1, (ClearFlag)3));
        Assert.Equal(true, manipulator.ClearData(client, 1, ClearFlag.FingerprintTemplates));
        // The users remain but have no templates left, and a user without templates gives no rows.
        Assert.Empty(manipulator.GetAllUserInfo(client, 1));
        Assert.True(manipulator.ClearAdmin(client, 1));
        // User 1's privilege 14 becomes 0.
        Assert.Equal(new[] { 0, 0, 0 }, manipulator.GetAllUserID(client, 1).Select(u => u.Privelage));
        Assert.True(manipulator.ClearGLog(client, 1));
        Assert.Empty(manipulator.GetLogData(client, 1, from, to));
    }

    [Fact]
    public void DeviceInfoNamesEachKnownField()
    {
        Assert.Equal("Phần mềm: Ver 6.60 - Nhà cung cấp: Vendor - PM Dev: 6.3.1 - Serial: SN1 - MAC: 00:17:61:00:00:01",
            manipulator.FetchDeviceInfo(Terminal.Connect("info"), 1));
    }
}

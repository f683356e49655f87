// Stand-in for the terminal's SDK (zkemkeeper, a Windows COM DLL) and for the terminal itself.
// Only the members that the project calls. The terminal's memory is the file <ip>_<port>.txt in the
// folder named by ZKEM_DEVICES (else the current folder); no file means no terminal there.
// Lines: INFO|firmware|vendor|SDK version|serial|MAC, USER|enroll no|name|password|privilege|enabled 1/0,
// TMP|enroll no|finger|flag|template, LOG|enroll no|yyyy-MM-dd HH:mm:ss|verify mode|in/out mode|work code; # comments.
// Changes stay in memory for the rest of the run; the file is never written. Writes made after
// BeginBatchUpdate wait for BatchUpdate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace zkemkeeper
{
    public class CZKEMClass
    {
        Dictionary<string, List<string[]>> data;
        int userPos, logPos, error;
        List<Action> batch;

        List<string[]> Users { get { return data["USER"]; } }
        List<string[]> Templates { get { return data["TMP"]; } }
        List<string[]> Logs { get { return data["LOG"]; } }

        public bool Connect_Net(string IPAdd, int Port)
        {
            var file = Path.Combine(Environment.GetEnvironmentVariable("ZKEM_DEVICES") ?? ".", IPAdd + "_" + Port + ".txt");
            if (!File.Exists(file))
            {
                error = -1;
                return false;
            }
            batch = null;
            data = new[] { "INFO", "USER", "TMP", "LOG" }.ToDictionary(k => k, k => new List<string[]>());
            foreach (var f in File.ReadAllLines(file).Where(l => !l.StartsWith("#")).Select(l => l.Trim().Split('|')))
                if (data.ContainsKey(f[0]))
                    data[f[0]].Add(f.Skip(1).ToArray());
            return true;
        }

        public void Disconnect()
        {
            data = null;
        }

        public bool GetLastError(ref int dwErrorCode)
        {
            dwErrorCode = error;
            return true;
        }

        public bool ReadAllUserID(int dwMachineNumber)
        {
            userPos = 0;
            return data != null;
        }

        public bool ReadAllTemplate(int dwMachineNumber)
        {
            // Only reports whether connected in this stub, while the real SDK reads all of the
            // terminal's templates into memory.
            return data != null;
        }

        public bool ReadAllGLogData(int dwMachineNumber)
        {
            logPos = 0;
            return data != null;
        }

        bool User(string[] u, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            u = u ?? new[] { "", "", "", "0", "0" };
            Name = u[1];
            Password = u[2];
            Privilege = int.Parse(u[3]);
            Enabled = u[4] == "1";
            return u[0] != "";
        }

        public bool SSR_GetAllUserInfo(int dwMachineNumber, out string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            var u = userPos < Users.Count ? Users[userPos++] : null;
            dwEnrollNumber = u == null ? "" : u[0];
            return User(u, out Name, out Password, out Privilege, out Enabled);
        }

        public bool SSR_GetUserInfo(int dwMachineNumber, string dwEnrollNumber, out string Name, out string Password, out int Privilege, out bool Enabled)
        {
            return User(Users.FirstOrDefault(u => u[0] == dwEnrollNumber), out Name, out Password, out Privilege, out Enabled);
        }

        public bool GetAllUserID(int dwMachineNumber, ref int dwEnrollNumber, ref int dwEMachineNumber, ref int dwBackupNumber, ref int dwMachinePrivilege, ref int dwEnable)
        {
            if (userPos >= Users.Count)
                return false;
            var u = Users[userPos++];
            dwEnrollNumber = int.Parse(u[0]);
            dwEMachineNumber = dwMachineNumber;
            dwMachinePrivilege = int.Parse(u[3]);
            dwEnable = int.Parse(u[4]);
            return true;
        }

        string[] Template(string dwEnrollNumber, int dwFingerIndex, out int Flag, out int TmpLength)
        {
            var t = Templates.FirstOrDefault(r => r[0] == dwEnrollNumber && r[1] == dwFingerIndex.ToString());
            Flag = t == null ? 0 : int.Parse(t[2]);
            TmpLength = t == null ? 0 : t[3].Length;
            return t;
        }

        public bool GetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out string TmpData, out int TmpLength)
        {
            var t = Template(dwEnrollNumber, dwFingerIndex, out Flag, out TmpLength);
            TmpData = t == null ? "" : t[3];
            return t != null;
        }

        // The first byte of the template; the real SDK fills the caller's buffer from there
        public bool GetUserTmpEx(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, out int Flag, out byte TmpData, out int TmpLength)
        {
            var t = Template(dwEnrollNumber, dwFingerIndex, out Flag, out TmpLength);
            TmpData = t == null || TmpLength == 0 ? (byte)0 : (byte)t[3][0];
            return t != null;
        }

        public bool SSR_GetGeneralLogData(int dwMachineNumber, out string dwEnrollNumber, out int dwVerifyMode, out int dwInOutMode, out int dwYear,
            out int dwMonth, out int dwDay, out int dwHour, out int dwMinute, out int dwSecond, ref int dwWorkCode)
        {
            var l = logPos < Logs.Count ? Logs[logPos++] : new[] { "", "0001-01-01 00:00:00", "0", "0", "0" };
            var t = DateTime.ParseExact(l[1], "yyyy-MM-dd HH:mm:ss", null);
            dwEnrollNumber = l[0];
            dwVerifyMode = int.Parse(l[2]);
            dwInOutMode = int.Parse(l[3]);
            dwWorkCode = int.Parse(l[4]);
            dwYear = t.Year;
            dwMonth = t.Month;
            dwDay = t.Day;
            dwHour = t.Hour;
            dwMinute = t.Minute;
            dwSecond = t.Second;
            return l[0] != "";
        }

        // Adds a row, or replaces the one whose first keys fields are the same; in a batch, at BatchUpdate
        bool Set(List<string[]> rows, int keys, params string[] row)
        {
            Action set = () =>
            {
                var i = rows.FindIndex(r => r.Take(keys).SequenceEqual(row.Take(keys)));
                if (i < 0)
                    rows.Add(row);
                else
                    rows[i] = row;
            };
            if (batch == null)
                set();
            else
                batch.Add(set);
            return true;
        }

        public bool SSR_SetUserInfo(int dwMachineNumber, string dwEnrollNumber, string Name, string Password, int Privilege, bool Enabled)
        {
            if (string.IsNullOrEmpty(dwEnrollNumber))
            {
                error = -2;
                return false;
            }
            return Set(Users, 1, dwEnrollNumber, Name, Password, Privilege.ToString(), Enabled ? "1" : "0");
        }

        public bool SetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, int Flag, string TmpData)
        {
            return Set(Templates, 2, dwEnrollNumber, dwFingerIndex.ToString(), Flag.ToString(), TmpData);
        }

        public bool BeginBatchUpdate(int dwMachineNumber, int UpdateFlag)
        {
            batch = new List<Action>();
            return data != null;
        }

        public bool BatchUpdate(int dwMachineNumber)
        {
            if (batch == null)
                return false;
            batch.ForEach(set => set());
            batch = null;
            return true;
        }

        /// <summary>
        /// Changes nothing in this stub; the real SDK makes the terminal reload its data after
        /// writes.
        /// </summary>
        public bool RefreshData(int dwMachineNumber)
        {
            return data != null;
        }

        // 1 attendance records, 2 fingerprint templates, 4 operation records (none held), 5 users and their templates
        public bool ClearData(int dwMachineNumber, int DataFlag)
        {
            if (DataFlag != 1 && DataFlag != 2 && DataFlag != 4 && DataFlag != 5)
            {
                error = -2;
                return false;
            }
            if (DataFlag == 1)
                Logs.Clear();
            if (DataFlag == 2 || DataFlag == 5)
                Templates.Clear();
            if (DataFlag == 5)
                Users.Clear();
            return true;
        }

        public bool ClearGLog(int dwMachineNumber)
        {
            return ClearData(dwMachineNumber, 1);
        }

        public bool ClearAdministrators(int dwMachineNumber)
        {
            foreach (var u in Users)
                u[3] = "0";
            return true;
        }

        // Device information from the INFO line
        bool Info(int i, out string value)
        {
            value = data["INFO"].Select(r => r[i]).FirstOrDefault() ?? "";
            return value != "";
        }

        public bool GetFirmwareVersion(int dwMachineNumber, ref string strVersion)
        {
            return Info(0, out strVersion);
        }

        public bool GetVendor(ref string strVendor)
        {
            return Info(1, out strVendor);
        }

        public bool GetSDKVersion(ref string strVersion)
        {
            return Info(2, out strVersion);
        }

        public bool GetSerialNumber(int dwMachineNumber, out string dwSerialNumber)
        {
            return Info(3, out dwSerialNumber);
        }

        public bool GetDeviceMAC(int dwMachineNumber, ref string sMAC)
        {
            return Info(4, out sMAC);
        }

        /// <summary>
        /// Always gives an empty format in this stub, while the real SDK reads it from the
        /// terminal.
        /// </summary>
        public bool GetWiegandFmt(int dwMachineNumber, ref string sWiegandFmt)
        {
            sWiegandFmt = "";
            return true;
        }
    }
}

/*
 * Wraps calls on a ZkemClient connection to read users, fingerprint templates and attendance
 * punches from a device, turn punches into per-day records, and write users, templates or clear
 * commands back. Each reading method first asks the client to load a data set into memory, then
 * pulls records one at a time until a getter returns false. GetLogData and GenerateReport both
 * call GetAllUserInfo for names, then group punches by a logical day that starts at 05:00, so a
 * punch before 05:00 counts toward the day before. Both sort their output and number it from 1 in
 * STT. UploadFTPTemplate expects the entries of one user to be adjacent, as GetAllUserInfo returns
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace _lormeVo
{
    /// <summary>
    /// Holds no fields; every method takes the client and machine number, so calls share only the
    /// data loaded by the client's Read calls.
    /// </summary>
    class DeviceManipulator
    {
        // Retrieve all enrolled users information from terminal
        public ICollection<UserInfo> GetAllUserInfo(ZkemClient objZkeeper, int machineNumber)
        {
            var result = new List<UserInfo>();
            string sdwEnrollNumber = string.Empty, sName = string.Empty, sPassword = string.Empty, sTmpData = string.Empty;
            int iPrivilege = 0, idwFingerIndex = 0, iFlag = 0, idwTmpLen = 0;
            bool bEnabled = false;

            objZkeeper.ReadAllUserID(machineNumber);//read all the user information to the memory
            objZkeeper.ReadAllTemplate(machineNumber);//read all the users' fingerprint templates to the memory

            // Each successful call yields the next user, and the loop ends when it returns false;
            // the out variables are overwritten on every pass.
            while (objZkeeper.SSR_GetAllUserInfo(machineNumber, out sdwEnrollNumber, out sName, out sPassword, out iPrivilege, out bEnabled))//get all the users' information from the memory
            {
                // Finger indices 0 to 9 are tried, and one UserInfo is added per finger that has a
                // template, so a user with three templates yields three entries and a user with
                // none yields no entry at all.
                for (idwFingerIndex = 0; idwFingerIndex < 10; idwFingerIndex++)
                {
                    if (objZkeeper.GetUserTmpExStr(machineNumber, sdwEnrollNumber, idwFingerIndex, out iFlag, out sTmpData, out idwTmpLen))
                    {
                        var userInfo = new UserInfo();
                        userInfo.MachineNumber = machineNumber;
                        userInfo.MaNhanVien = sdwEnrollNumber;
                        userInfo.TenNhanVien = sName;
                        userInfo.FingerIndex = idwFingerIndex;
                        userInfo.TmpData = sTmpData;
                        userInfo.Privelage = iPrivilege;
                        userInfo.Password = sPassword;
                        userInfo.Enabled = bEnabled;
                        // The flag is kept as text and turned back into an int by
                        // UploadFTPTemplate.
                        userInfo.iFlag = iFlag.ToString();

                        result.Add(userInfo);
                    }
                }

            }
            return result;
        }

        public ICollection<MachineInfo> GetLogData(ZkemClient objZkeeper, int machineNumber, DateTime fromDate, DateTime toDate,
                                                   string filterString = null)
        {
            string sdwEnrollNumber = "";
            int idwVerifyMode = 0;
            int idwInOutMode = 0;
            int idwYear = 0;
            int idwMonth = 0;
            int idwDay = 0;
            int idwHour = 0;
            int idwMinute = 0;
            int idwWorkcode = 0;
            int idwSecond = 0;
            var logs = new List<MachineInfo>();
            // Users are read before the punch log is loaded and serve only for name lookup and the
            // name filter.
            var users = GetAllUserInfo(objZkeeper, machineNumber);

            objZkeeper.ReadAllGLogData(machineNumber);
            while (objZkeeper.SSR_GetGeneralLogData(machineNumber, out sdwEnrollNumber, out idwVerifyMode,
                                                    out idwInOutMode, out idwYear, out idwMonth, out idwDay, out idwHour,
                                                    out idwMinute, out idwSecond, ref idwWorkcode))
            {
                var dt = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond);
                // Builds the 05:00 cutoff on the punch's calendar day; a punch at 03:30 falls
                // before it, so its logical day moves back one day, while a punch at 05:00 or
                // later keeps its own date.
                var adjustedTime = new DateTime(dt.Year, dt.Month, dt.Day, 5, 0, 0);
                if (dt < adjustedTime)
                    adjustedTime = adjustedTime.AddDays(-1);

                var logDate = adjustedTime.ToString("yyyy-MM-dd");
                // The upper bound is one day past toDate and inclusive: with toDate at 00:00 of a
                // day, every punch of that day and one exactly at 00:00 of the next pass. The
                // range check uses the raw punch time, not the logical day.
                var adjustedToDate = toDate.AddDays(1);
                if (dt < fromDate || dt > adjustedToDate)
                    continue;

                // Takes the first entry for this enroll number, since GetAllUserInfo repeats a
                // user once per finger; when none matches, the name stays null.
                var user = users.FirstOrDefault(u => u.MaNhanVien == sdwEnrollNumber);

                // With a filter, a punch is kept when its enroll number contains the filter
                // case-sensitively or the user's name contains it ignoring case.
                if (!string.IsNullOrEmpty(filterString) && !(sdwEnrollNumber.Contains(filterString) ||
                    (user != null && user.TenNhanVien.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0)))
                    continue;
                
                // Finds this employee's latest record for the same logical day, ordered by its VAO
                // time; Int32.Parse throws FormatException for a non-numeric enroll number.
                var existingLog = logs
                    .Where(x => x.MaNhanVien == Int32.Parse(sdwEnrollNumber) && x.NgayCC == logDate)
                    .OrderBy(x => DateTime.ParseExact(x.VAO, "yyyy-MM-dd HH:mm:ss", null))
                    .LastOrDefault();

                var dateTimeStr = dt.ToString("yyyy-MM-dd HH:mm:ss");

                // Punches pair in the order the device returns them: with no open record a new one
                // starts with VAO, and an open record gets RA. Punches at 08:00, 12:00, 13:00 and
                // 17:00 give 08:00 to 12:00 and 13:00 to 17:00; a fifth punch would open a third
                // record with RA left empty.
                if (existingLog == null || !string.IsNullOrEmpty(existingLog.RA))
                {
                    logs.Add(new MachineInfo
                    {
                        MaNhanVien = Int32.Parse(sdwEnrollNumber),
                        NgayCC = logDate,
                        VAO = dateTimeStr,
                        TenNhanVien= user?.TenNhanVien
                    });
                }
                else
                {
                    existingLog.RA = dateTimeStr;
                }
            }

            // Sorted by employee number, name, logical day, then VAO time.
            var sortedLogs = logs.OrderBy(x => x.MaNhanVien)
                .ThenBy(x => x.TenNhanVien)
                .ThenBy(x => DateTime.ParseExact(x.NgayCC, "yyyy-MM-dd", null))
                .ThenBy(x => DateTime.ParseExact(x.VAO, "yyyy-MM-dd HH:mm:ss", null))
                .ToList();

            // STT numbers the sorted records from 1 in that order, so it follows any change to the
            // sort.
            int sortedNumber = 1;
            foreach (var result in sortedLogs)
            {
                result.STT = sortedNumber++;
            }

            return sortedLogs;
        }

        public ICollection<ReportInfo> GenerateReport(ZkemClient objZkeeper, int machineNumber, DateTime fromDate, DateTime toDate,
            int hour = 5, string filterString = null)
        {
            string sdwEnrollNumber = "";
            int idwVerifyMode = 0;
            int idwInOutMode = 0;
            int idwYear = 0;
            int idwMonth = 0;
            int idwDay = 0;
            int idwHour = 0;
            int idwMinute = 0;
            int idwWorkcode = 0;
            int idwSecond = 0;
            var reports = new List<ReportInfo>();
            // Every punch is kept as a time and enroll number pair before any filtering; the date
            // range and user are applied per user below.
            var logs = new List<Tuple<DateTime, string>>();
            var users = GetAllUserInfo(objZkeeper, machineNumber);
            var adjustedToDate = toDate.AddDays(1);

            objZkeeper.ReadAllGLogData(machineNumber);
            while (objZkeeper.SSR_GetGeneralLogData(machineNumber, out sdwEnrollNumber, out idwVerifyMode,
                                                    out idwInOutMode, out idwYear, out idwMonth, out idwDay, out idwHour,
                                                    out idwMinute, out idwSecond, ref idwWorkcode))
            {
                var time = new DateTime(idwYear, idwMonth, idwDay, idwHour, idwMinute, idwSecond);
                logs.Add(new Tuple<DateTime, string>(time, sdwEnrollNumber));
            }

            // GroupBy with First keeps one entry per enroll number, because GetAllUserInfo returns
            // one per stored finger.
            foreach (var user in users.GroupBy(u => u.MaNhanVien).Select(g => g.First()))
            {
                if (!string.IsNullOrEmpty(filterString) && !(user.MaNhanVien.Contains(filterString) ||
                    user.TenNhanVien.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                // Keeps this user's punches from fromDate to one day past toDate, both inclusive,
                // sorted by time so every gap added below is non-negative.
                var enrollLogs = logs
                    .Where(log => log.Item2 == user.MaNhanVien && log.Item1 >= fromDate && log.Item1 <= adjustedToDate)
                    .OrderBy(log => log.Item1)
                    .ToList();
                DateTime? lastDate = null;
                // Sum of the gaps between consecutive punches of the current logical day, which
                // comes to the last punch minus the first.
                double? calcTime = 0;
                string previousDay = null;

                foreach (var log in enrollLogs)
                {
                    var time = log.Item1;
                    var adjustedTime = new DateTime(time.Year, time.Month, time.Day, 5, 0, 0);
                    if (time < adjustedTime)
                        adjustedTime = adjustedTime.AddDays(-1);

                    var adjustedTimeStr = adjustedTime.ToString("yyyy-MM-dd");

                    if (previousDay == null)
                        previousDay = adjustedTimeStr;

                    // A change of logical day closes the previous one: its row gets Cong 1 only
                    // when the hours exceed hour strictly, then the total resets and the current
                    // punch becomes the first of the new day.
                    if (adjustedTimeStr != previousDay)
                    {
                        reports.Add(new ReportInfo
                        {
                            MaNhanVien = Int32.Parse(user.MaNhanVien),
                            TenNhanVien = user.TenNhanVien,
                            Ngay = previousDay,
                            Cong = calcTime > hour ? 1 : 0
                        });

                        calcTime = 0;
                        previousDay = adjustedTimeStr;
                        lastDate = null;
                    }

                    if (!lastDate.HasValue)
                        lastDate = time;
                    else
                    {
                        // With hour 5, punches at 08:00, 12:00 and 17:30 add 4 and 5.5 for 9.5
                        // hours, giving Cong 1; a day with a single punch adds nothing and gives
                        // 0.
                        calcTime += (time - lastDate.Value).TotalHours;
                        lastDate = time;
                    }
                }

                // Emits the last open day; previousDay is still null only when the user had no
                // punch in range, and such a user gets no row.
                if (previousDay != null)
                {
                    reports.Add(new ReportInfo
                    {
                        MaNhanVien = Int32.Parse(user.MaNhanVien),
                        TenNhanVien = user.TenNhanVien,
                        Ngay = previousDay,
                        Cong = calcTime > hour ? 1 : 0
                    });
                }
            }

            // Sorted by employee number then day before STT numbering.
            var sortedReports = reports.OrderBy(x => x.MaNhanVien)
                .ThenBy(x => DateTime.ParseExact(x.Ngay, "yyyy-MM-dd", null)).ToList();

            int sortedNumber = 1;
            foreach (var result in sortedReports)
            {
                result.STT = sortedNumber++;
            }

            return sortedReports;
        }

        // Retrieve all user IDs to dataTable
        // FOR FP MACHINE
        public ICollection<UserIDInfo> GetAllUserID(ZkemClient objZkeeper, int machineNumber)
        {
            int iBackupNumber = 0;
            int iMachineNumber = 0;
            int iEnrollNumber = 0;
            int iPrivilege = 0;
            int iEnabled = 0;

            var result = new List<UserIDInfo>();

            objZkeeper.ReadAllUserID(machineNumber);
            // Enumerates records loaded by ReadAllUserID, filling the ref ints on each pass until
            // the call returns false.
            while (objZkeeper.GetAllUserID(machineNumber, ref iEnrollNumber, ref iMachineNumber, ref iBackupNumber,
                                           ref iPrivilege, ref iEnabled))
            {
                var userInfo = new UserIDInfo();
                userInfo.BackUpNumber = iBackupNumber;
                userInfo.Enabled = iEnabled;
                userInfo.EnrollNumber = iEnrollNumber;
                userInfo.MachineNumber = iMachineNumber;
                userInfo.Privelage = iPrivilege;
                result.Add(userInfo);
            }
            return result;
        }
        public void GetGeneratLog(ZkemClient objZkeeper, int machineNumber, string enrollNo)
        {
            string sName = null;
            string sPassword = null;
            int iPrivilege = 0;
            bool bEnabled = false;

            #region Get Standard Fingerprint Template

            byte[] TmpData = new byte[2000]; // to store template data
            int idwTmpLen = 0, iFlag = 0; // to store template length
            int index = 0; // to index finger

            objZkeeper.ReadAllTemplate(machineNumber); // read all the user's finger templates to the memory

            // Stops after ten finger indices, when the user lookup fails, or at the first index
            // whose template read succeeds; index++ inside the call advances it even when the read
            // fails.
            while (index < 10 && objZkeeper.SSR_GetUserInfo(machineNumber, enrollNo, out sName, out sPassword, out iPrivilege, out bEnabled))//download user infomation from the memory
            {
                // The first buffer element is passed as the out target for the template data, and
                // its length goes to idwTmpLen; both stay local to this method.
                if (objZkeeper.GetUserTmpEx(machineNumber, enrollNo, index++, out iFlag, out TmpData[0], out idwTmpLen))//get the first template of fingers 0-9 and its length from the memory
                    break;
            }
            #endregion
        }

        // Upload one user's fingerprint template to terminal
        public bool PushUserDataToDevice(ZkemClient objZkeeper, int machineNumber, string enrollNo)
        {
            string sName = string.Empty, sPassword = string.Empty;
            int iPrivilege = 1;
            // Sends a record for the enroll number with empty name and password, privilege 1 and
            // enabled set, and returns the call's result.
            return objZkeeper.SSR_SetUserInfo(machineNumber, enrollNo, sName, sPassword, iPrivilege, true);
        }

        // Upload one user's fingerprint template to terminal
        // FOR FP MACHINE
        public bool UploadFTPTemplate(ZkemClient objZkeeper, int machineNumber, List<UserInfo> lstUserInfo)
        {
            string sName = string.Empty, sPassword = string.Empty, strTmp = string.Empty;
            int iPrivilege = 0, idwFingerIndex = 0;
            int iflag = 1, idwBackupNumber = 1, index = 0;

            // All writes below go into the batch opened here, and BatchUpdate sends them at the
            // end.
            if (objZkeeper.BeginBatchUpdate(machineNumber, idwBackupNumber)) //create memory space for batching data
            {
                string enrollNo = "";
                string lastEnrollNo = "";

                for (index = 0; index < lstUserInfo.Count; index++)
                {
                    enrollNo = lstUserInfo[index].MaNhanVien;
                    sName = lstUserInfo[index].TenNhanVien;
                    idwFingerIndex = lstUserInfo[index].FingerIndex;
                    strTmp = lstUserInfo[index].TmpData;
                    iPrivilege = lstUserInfo[index].Privelage;
                    sPassword = lstUserInfo[index].Password;
                    // Convert.ToInt32 gives 0 for a null flag and throws FormatException for
                    // non-numeric text.
                    iflag = Convert.ToInt32(lstUserInfo[index].iFlag);

                    // User info is set only on the first entry of each run with the same enroll
                    // number, and later entries add templates only; entries of one user split
                    // apart would write the user record again.
                    if (enrollNo != lastEnrollNo)
                    {
                        if (objZkeeper.SSR_SetUserInfo(machineNumber, enrollNo, sName, sPassword, iPrivilege, true))
                        {
                            // Any failed call returns false at once, without calling BatchUpdate.
                            if (!objZkeeper.SetUserTmpExStr(machineNumber, enrollNo, idwFingerIndex, iflag, strTmp))
                                return false;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        if (!objZkeeper.SetUserTmpExStr(machineNumber, enrollNo, idwFingerIndex, iflag, strTmp))
                            return false;
                    }

                    lastEnrollNo = enrollNo;
                }

                // Runs even for an empty list; the refresh result is ignored and the batch result
                // is returned.
                var bSuccess = objZkeeper.BatchUpdate(machineNumber); //upload all the data in the memory
                objZkeeper.RefreshData(machineNumber); //the data in the device should be refreshed
                return bSuccess;
            }

            return false;
        }

        /// <summary>
        /// Returns object: the RefreshData result on success, or the int error code from
        /// GetLastError on failure, so callers must check the type.
        /// </summary>
        public object ClearData(ZkemClient objZkeeper, int machineNumber, ClearFlag clearFlag)
        {
            // The enum value is passed as its underlying int.
            var success = objZkeeper.ClearData(machineNumber, (int)clearFlag);
            if (success)
            {
                return objZkeeper.RefreshData(machineNumber);
            }
            else
            {
                int idwErrorCode = 0;
                objZkeeper.GetLastError(ref idwErrorCode);
                return idwErrorCode;
            }
        }

        public bool ClearGLog(ZkemClient objZkeeper, int machineNumber)
        {
            return objZkeeper.ClearGLog(machineNumber);
        }

        public bool ClearAdmin(ZkemClient objZkeeper, int machineNumber)
        {
            return objZkeeper.ClearAdministrators(machineNumber);
        }

        // This function will fetch various machine data 
        public string FetchDeviceInfo(ZkemClient objZkeeper, int machineNumber)
        {
            var result = new StringBuilder();
            var buffer = string.Empty;

            // Get firmware data
            objZkeeper.GetFirmwareVersion(machineNumber, ref buffer);
            // Each part is appended only when non-blank, with " - " after it, so the text can end
            // with the separator when the MAC is blank.
            if (buffer.Trim() != string.Empty)
                result.Append("Phần mềm: ").Append(buffer).Append(" - ");

            // Get vendor data
            buffer = string.Empty;
            objZkeeper.GetVendor(ref buffer);
            if (buffer.Trim() != string.Empty)
                result.Append("Nhà cung cấp: ").Append(buffer).Append(" - ");

            // Get Wiegand data
            string sWiegandFmt = string.Empty;
            objZkeeper.GetWiegandFmt(machineNumber, ref sWiegandFmt);

            // Get SDK version
            buffer = string.Empty;
            objZkeeper.GetSDKVersion(ref buffer);
            if (buffer.Trim() != string.Empty)
                result.Append("PM Dev: ").Append(buffer).Append(" - ");

            // Get serial number
            buffer = string.Empty;
            objZkeeper.GetSerialNumber(machineNumber, out buffer);
            if (buffer.Trim() != string.Empty)
                result.Append("Serial: ").Append(buffer).Append(" - ");

            // Get MAC address
            buffer = string.Empty;
            objZkeeper.GetDeviceMAC(machineNumber, ref buffer);
            if (buffer.Trim() != string.Empty)
                result.Append("MAC: ").Append(buffer);

            // An empty string comes back when every part is blank.
            return result.ToString();
        }
    }
}

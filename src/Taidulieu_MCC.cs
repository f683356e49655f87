/*
 * Builds a WinForms window whose flow panel holds input boxes and buttons, each button running one
 * DeviceManipulator action on the time-attendance terminal with machine number 1. KetNoi sets or
 * clears the connection in objZkeeper, and the click handler refuses every job except connect and
 * export while it is null. Reads are bound to the grid, writes and clears report a result in the
 * status label, and export writes the grid as it stands to an xlsx file with EPPlus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OfficeOpenXml; // Thư viện EPPlus

namespace _lormeVo
{
    // Cửa sổ chính: kết nối máy chấm công, tải dữ liệu và xuất Excel
    public class Taidulieu_MCC : Form
    {
        const int machineNumber = 1;
        readonly DeviceManipulator manipulator = new DeviceManipulator();
        /// <summary>
        /// Null while disconnected; only KetNoi sets or clears it.
        /// </summary>
        ZkemClient objZkeeper;
        /// <summary>
        /// Set only by the employees button and kept across reconnects, so employees read from one
        /// terminal can be uploaded to another after reconnecting.
        /// </summary>
        List<UserInfo> lstUserInfo;

        /// <summary>
        /// txtPort and txtHour are read with int.Parse on each click, so text that is not a whole
        /// number throws FormatException instead of showing a status.
        /// </summary>
        internal readonly TextBox txtIP = new TextBox(), txtPort = new TextBox { Text = "4370" }, txtHour = new TextBox { Text = "5" }, txtFilter = new TextBox();
        internal readonly DateTimePicker dtFrom = new DateTimePicker(), dtTo = new DateTimePicker();
        readonly ComboBox cboClear = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        internal readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        internal readonly DataGridView dgv = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        internal readonly Label lblStatus = new Label { Dock = DockStyle.Bottom, Height = 40 };

        public Taidulieu_MCC()
        {
            Text = "Tải dữ liệu máy chấm công";
            Width = 1100;
            Height = 650;
            Add("IP:", txtIP);
            Add("Cổng:", txtPort);
            Button("Kết nối / Ngắt kết nối", KetNoi, false);
            Add("Từ ngày:", dtFrom);
            Add("Đến ngày:", dtTo);
            Add("Số giờ:", txtHour);
            Add("Mã NV / Tên:", txtFilter);
            // Date drops the pickers' time of day, so the range is given as whole days.
            Button("Dữ liệu chấm công", () => HienThi(manipulator.GetLogData(objZkeeper, machineNumber, dtFrom.Value.Date, dtTo.Value.Date, txtFilter.Text)));
            Button("Báo cáo công", () => HienThi(manipulator.GenerateReport(objZkeeper, machineNumber, dtFrom.Value.Date, dtTo.Value.Date, int.Parse(txtHour.Text), txtFilter.Text)));
            Button("Nhân viên và vân tay", () => HienThi(lstUserInfo = manipulator.GetAllUserInfo(objZkeeper, machineNumber).ToList()));
            Button("Mã nhân viên", () => HienThi(manipulator.GetAllUserID(objZkeeper, machineNumber)));
            Button("Tải nhân viên lên máy", () => lblStatus.Text = lstUserInfo == null ? "Chưa đọc danh sách nhân viên"
                : "Tải nhân viên lên máy: " + manipulator.UploadFTPTemplate(objZkeeper, machineNumber, lstUserInfo));
            Button("Thêm nhân viên", () => lblStatus.Text = "Thêm nhân viên: " + manipulator.PushUserDataToDevice(objZkeeper, machineNumber, txtFilter.Text));
            // Items are boxed ClearFlag values, so SelectedItem casts straight back to the enum on
            // the clear button, and DropDownList allows no other entry.
            cboClear.Items.AddRange(Enum.GetValues(typeof(ClearFlag)).Cast<object>().ToArray());
            cboClear.SelectedIndex = 0;
            panel.Controls.Add(cboClear);
            Button("Xóa dữ liệu", () => lblStatus.Text = "Xóa dữ liệu: " + manipulator.ClearData(objZkeeper, machineNumber, (ClearFlag)cboClear.SelectedItem));
            Button("Xóa dữ liệu chấm công", () => lblStatus.Text = "Xóa dữ liệu chấm công: " + manipulator.ClearGLog(objZkeeper, machineNumber));
            Button("Xóa quản trị viên", () => lblStatus.Text = "Xóa quản trị viên: " + manipulator.ClearAdmin(objZkeeper, machineNumber));
            Button("Xuất Excel", XuatExcel, false);
            // Added first because WinForms docks from the last added control to the first, so the
            // panel and label take their space before the grid fills the rest.
            Controls.Add(dgv);
            Controls.Add(panel);
            Controls.Add(lblStatus);
        }

        void Add(string label, Control control)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            panel.Controls.Add(control);
        }

        void Button(string text, Action job, bool needsConnection = true)
        {
            var button = new Button { Text = text, AutoSize = true };
            // The handler reads objZkeeper at click time, not when the button is made, so one
            // handler serves both before and after connecting.
            button.Click += (s, e) =>
            {
                if (needsConnection && objZkeeper == null)
                    lblStatus.Text = "Chưa kết nối máy chấm công";
                else
                    job();
            };
            panel.Controls.Add(button);
        }

        void HienThi(object rows)
        {
            dgv.DataSource = rows;
            // With AllowUserToAddRows false there is no blank new row, so the count equals the
            // number of bound items.
            lblStatus.Text = "Số dòng: " + dgv.Rows.Count;
        }

        void KetNoi()
        {
            if (objZkeeper != null)
            {
                objZkeeper.Disconnect();
                objZkeeper = null;
                lblStatus.Text = "Đã ngắt kết nối";
                return;
            }
            var client = new ZkemClient();
            if (client.Connect_Net(txtIP.Text.Trim(), int.Parse(txtPort.Text)))
            {
                objZkeeper = client;
                lblStatus.Text = "Đã kết nối: " + manipulator.FetchDeviceInfo(objZkeeper, machineNumber);
            }
            else
            {
                int idwErrorCode = 0;
                // Read from the client that failed, which is then dropped, so the window stays
                // disconnected.
                client.GetLastError(ref idwErrorCode);
                lblStatus.Text = "Không kết nối được máy chấm công, mã lỗi: " + idwErrorCode;
            }
        }

        void XuatExcel()
        {
            using (var dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" })
                if (dialog.ShowDialog() == DialogResult.OK)
                    XuatExcel(dialog.FileName);
        }

        /// <summary>
        /// Header texts go to row 1, and grid row r, column c goes to cell [r + 2, c + 1] because
        /// EPPlus counts from 1; grid row 0, column 0 lands in A2.
        /// </summary>
        internal void XuatExcel(string fileName)
        {
            using (var package = new ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Dữ liệu");
                foreach (DataGridViewColumn column in dgv.Columns)
                    sheet.Cells[1, column.Index + 1].Value = column.HeaderText;
                foreach (DataGridViewRow row in dgv.Rows)
                    foreach (DataGridViewCell cell in row.Cells)
                        sheet.Cells[row.Index + 2, cell.ColumnIndex + 1].Value = cell.Value;
                package.SaveAs(new FileInfo(fileName));
            }
            lblStatus.Text = "Đã xuất Excel: " + fileName;
        }
    }
}

/*
 * Drives the main window the way a user would, clicking its buttons by caption, against a terminal
 * file written through Terminal, and then reopens the exported workbook to check it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using _lormeVo;
using OfficeOpenXml;
using Xunit;

public class Taidulieu_MCCTests
{
    static void Click(Taidulieu_MCC form, string text)
    {
        form.panel.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
    }

    [Fact]
    public void WindowConnectsLoadsTheLogAndExportsTheGrid()
    {
        // Writes window_4370.txt and sets ZKEM_DEVICES before the form connects with IP "window"
        // and its default port 4370.
        Terminal.Connect("window");
        var file = Path.Combine(Terminal.Folder, "log.xlsx");
        using (var form = new Taidulieu_MCC())
        {
            form.Show();
            Click(form, "Dữ liệu chấm công");
            Assert.Equal("Chưa kết nối máy chấm công", form.lblStatus.Text);
            form.txtIP.Text = "missing";
            Click(form, "Kết nối / Ngắt kết nối");
            Assert.Equal("Không kết nối được máy chấm công, mã lỗi: -1", form.lblStatus.Text);
            form.txtIP.Text = "window";
            Click(form, "Kết nối / Ngắt kết nối");
            Assert.StartsWith("Đã kết nối: Phần mềm: Ver 6.60", form.lblStatus.Text);
            Click(form, "Tải nhân viên lên máy");
            Assert.Equal("Chưa đọc danh sách nhân viên", form.lblStatus.Text);
            form.dtFrom.Value = new DateTime(2026, 12, 1);
            form.dtTo.Value = new DateTime(2026, 12, 3);
            Click(form, "Dữ liệu chấm công");
            form.XuatExcel(file);
        }
        using (var package = new ExcelPackage(new FileInfo(file)))
        {
            var sheet = package.Workbook.Worksheets[1];
            // One header row plus the four log rows.
            Assert.Equal(5, sheet.Dimension.End.Row);
            Assert.Equal(new object[] { "STT", "MaNhanVien", "TenNhanVien", "NgayCC", "VAO", "RA", "Time" }, Enumerable.Range(1, 7).Select(c => sheet.Cells[1, c].Value));
            // Row 3 holds the second pair; numbers come back from the sheet as doubles and dates
            // as text.
            Assert.Equal(new object[] { 2.0, 1.0, "An", "2026-12-02", "2026-12-02 22:00:00", "2026-12-03 03:00:00", 5.0 }, Enumerable.Range(1, 7).Select(c => sheet.Cells[3, c].Value));
        }
    }
}

using System;
using DevExpress.XtraEditors;
using System.Data.SqlClient;
using OfficeOpenXml; // Thư viện EPPlus
using System.Windows.Forms;

namespace _lormeVo
{
    public class ReportInfo
    {
        public int STT { get; set; }
        public int MaNhanVien { get; set; }
        public string TenNhanVien { get; set; }

        // Các thuộc tính cho dữ liệu báo cáo
        public string Ngay { get; set; }
        public int Cong { get; set; }

     
    }

    public class MachineInfo
    {
        public int STT { get; set; }  
        public int MaNhanVien { get; set; }  
        public string TenNhanVien { get; set; }  
        public string NgayCC { get; set; }
        public string VAO { get; set; }
        public string RA { get; set; }
        public double Time
        {
            get
            {
                // Kiểm tra nếu VAO hoặc RA rỗng, thì trả về 0
                if (string.IsNullOrEmpty(VAO) || string.IsNullOrEmpty(RA))
                {
                    return 0;
                }

                DateTime vao = DateTime.ParseExact(VAO, "yyyy-MM-dd HH:mm:ss", null);
                DateTime ra = DateTime.ParseExact(RA, "yyyy-MM-dd HH:mm:ss", null);


                // Tính toán thời gian
                double totalTime = (ra - vao).TotalHours;


                // Làm tròn và trả về giá trị thời gian
                return Math.Round(totalTime, 2); // Làm tròn 2 số thập phân
            }
        }

        public class ReportInfo
        {
            public int STT { get; set; }
            public int MaNhanVien { get; set; }
            public string TenNhanVien { get; set; }
            public string Ngay { get; set; }
            public int Cong { get; set; }
        }
    }

    public class UserInfo
    {
        public int MachineNumber { get; set; }
        public string MaNhanVien { get; set; }
        public string TenNhanVien { get; set; }
        public int FingerIndex { get; set; }
        public string TmpData { get; set; }
        public int Privelage { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
        public string iFlag { get; set; }
    }

    public class UserIDInfo
    {
        public int MachineNumber { get; set; }
        public int EnrollNumber { get; set; }
        public int BackUpNumber { get; set; }
        public int Privelage { get; set; }
        public int Enabled { get; set; }
    }

    // Loại dữ liệu cần xóa trên máy chấm công
    public enum ClearFlag
    {
        AttendanceRecords = 1,
        FingerprintTemplates = 2,
        OperationRecords = 4,
        UserInformation = 5
    }
}

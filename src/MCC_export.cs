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

                DateTime vao = DateTime.ParseExact(VAO, "HH:mm", null);
                DateTime ra = DateTime.ParseExact(RA, "HH:mm", null);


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

}

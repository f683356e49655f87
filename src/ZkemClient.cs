namespace _lormeVo
{
    // Client của máy chấm công: các lệnh của SDK zkemkeeper
    public class ZkemClient : zkemkeeper.CZKEMClass
    {
    }
}

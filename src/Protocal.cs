//通信协议
public class Protocal
{
    /// <summary>
    /// The base address ends in '?', so request parameters can be appended directly.
    /// </summary>
    public static readonly string URL_MAIN = "http://share.example/cmd.jsp?";
    public static readonly string cmd_submit_device_info = "submit_device_info";

    public static readonly string URL_MAIN_PAY = "http://pay1.example/pay.jsp?";
    public static readonly string URL_MAIN_PAY_CHECK = "http://pay1.example/pay_order_verify.jsp?";
}

// Stand-in for the platform billing plug-in's purchase record (GooglePaymentTransaction); no store here.
public class GooglePaymentTransaction
{
    public string signedData;
    public string signature;
}

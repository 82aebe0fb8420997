// Starts the stand-in for the Dratalor gateway: DratalorGateway.exe [prefix] [consumer key] [consumer secret]
using System;
using System.Threading;

namespace DratalorGateway
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8088/";
            string consumerKey = args.Length > 1 ? args[1] : "example-key";
            string consumerSecret = args.Length > 2 ? args[2] : "example-secret";
            var gateway = new Gateway(prefix, consumerKey, consumerSecret);
            gateway.Start();
            Console.WriteLine("Dratalor gateway stand-in on " + prefix + " for consumer key " + consumerKey);
            Console.WriteLine("paths: request_token access_token post_transaction api/DirectOrderInfo api/VerifyDirectOrderInfo api/VerifyOrderByMerchantRef api/UserInfo api/PaymentRequestInfo api/AuthorizedPayments api/InsurancePayments api/InsurancePaymentItem api/LogIncomingSms api/DirectOrderUrl api/InsuranceOrderUrl");
            Console.WriteLine("press Enter to stop");
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            gateway.Stop();
        }
    }
}

// Stand-in for the Alipay member client, a billing service that is not rebuilt: it never makes a
// member and always reports that the member could not be made.
namespace CommonAliPay
{
    public class AliMember
    {
        public AliMember(string service, string partner, string key, string signType, string email, string name)
        {
        }
    }

    public class AliPay
    {
        public bool CreateAliMember(string gateway, AliMember member)
        {
            return false;
        }
    }
}

/*
 * The maker's framework: the result of an operation, a status code (100 success, 400 failure in
 * this program) and a value or message.
 */
namespace Adf.Core.Entity
{
    public class ExeMsgInfo
    {
        public ExeMsgInfo()
        {
        }

        public ExeMsgInfo(int retStatus, string retValue)
        {
            RetStatus = retStatus;
            RetValue = retValue;
        }

        public int RetStatus { get; set; }

        public string RetValue { get; set; }
    }
}

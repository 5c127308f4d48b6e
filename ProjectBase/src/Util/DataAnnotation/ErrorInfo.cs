/*
 * Carries one validation message, as Validator.GetErrors reports one per failing attribute.
 */
namespace ProjectBase.Util.DataAnnotation
{
    public class ErrorInfo
    {
        public ErrorInfo(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; private set; }
    }
}

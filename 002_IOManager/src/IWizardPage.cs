/*
 * Contract for a wizard page whose Proceed returns a boolean answer.
 */
namespace IOManager
{
    public interface IWizardPage
    {
        bool Proceed();
    }
}

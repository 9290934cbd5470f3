/*
 * Contract for reporting progress as an integer value, with optional status text.
 */
namespace IOManager
{
    public interface IProgressDialog
    {
        void UpdateProgress(int value, string status = "");
        void ResetProgress();
    }
}

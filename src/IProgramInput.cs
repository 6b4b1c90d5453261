/*
 * Declares a single Launch entry point for a program input mode.
 */
namespace Flare_Target_Spreadsheets
{
    public interface IProgramInput
    {
        void Launch();
    }
}

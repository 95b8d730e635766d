/*
 * Declares a class with no members except a parameterless constructor.
 */
namespace Salary.Rule
{
    public class FileList
    {
        public FileList()
        {
        }
    }
}

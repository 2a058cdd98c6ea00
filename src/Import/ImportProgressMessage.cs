/*
 * Holds an import progress value with its message text.
 */
namespace Spark.Import
{
    public class ImportProgressMessage
    {
        public int Progress;
        public string Message;
    }
}

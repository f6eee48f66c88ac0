/*
 * Declares an internal class holding one private string field set to a fixed value.
 */
namespace Power_BI_Helper_Application
{
    internal class test_bratetec
    {
        private string bratetec = "test22222";
    }
}

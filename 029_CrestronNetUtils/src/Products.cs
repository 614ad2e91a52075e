/*
 * String constants for product model codes and culture names for product languages, for comparison
 * against values used elsewhere.
 */
namespace Crestron.Net.Utils
{
    public class ProductLanguage
    {
        public const string English = "en-US";
        public const string Franch = "fr-FR";
        public const string Chinese_Simplied = "zh-CN";
    }

    public class Products
    {
        public const string RL = "RL";
        public const string RL_100 = "RL-100";
        public const string RL_200 = "RL-200";
        public const string RIGEL = "RIGEL";
    }
}

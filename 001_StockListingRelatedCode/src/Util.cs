/*
 * Splits a rule at each literal )-( sequence: a)-(b yields a, b.
 */
using System;
using System.Text.RegularExpressions;
namespace StockListingRelatedCode {
    public class Util {
        //解码规则
        public static string[] DecodeRule(string rule) {
            return Regex.Split(rule, @"\)\-\(");
        }
    }
}

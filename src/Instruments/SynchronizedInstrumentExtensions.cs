/*
 * Extends any synchronized instrument with formatted commands and typed queries. Arguments pass
 * through Parser.GetScpiValue before formatting, and typed overloads hand the reply to Parser, so
 * a parse failure surfaces only after the query has run.
 */
namespace Keysight.HiSlip.Client.Instruments
{
    using System;
    using System.Linq;
    public static class SynchronizedInstrumentExtensions
    {
        public static T Query<T>(this ISynchronizedInstrument instrument, string query)
        {
            var result = instrument.Query(query);
            return Parser.Parse<T>(result);
        }

        public static T Query<T>(this ISynchronizedInstrument instrument, string queryFormat, params object[] values)
        {
            // This resolves to the formatting Query extension below, because the interface has no
            // Query overload taking an object array.
            string result = instrument.Query(queryFormat, values);
            return Parser.Parse<T>(result);
        }

        public static string Query(this ISynchronizedInstrument instrument, string queryFormat, params object[] values)
        {
            // Each value is turned into a string first, so format specifiers in the pattern apply
            // to those strings, not to the original numbers.
            return instrument
                .Query(
                    string.Format(
                        queryFormat,
                        values.Select(Parser.GetScpiValue).ToArray()));
        }

        public static object Query(this ISynchronizedInstrument instrument, string queryFormat, object[] values, Type returnType)
        {
            string result = instrument
                .Query(
                    queryFormat,
                    values);
            return Parser.Parse(result, returnType);
        }

        public static void Command(this ISynchronizedInstrument instrument, string commandFormat, params object[] values)
        {
            instrument
                .Command(
                    string.Format(
                        commandFormat,
                        values.Select(Parser.GetScpiValue).ToArray()));
        }
    }
}

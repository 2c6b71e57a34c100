/*
 * Holds three strings: a header key and a value that identify a row, and the header whose value is
 * to be returned.
 */
namespace ObreRel.ApiModels
{
    public class CsvApiHelper
    {
        public string HeaderKeyToFindRowAsId { get; set; }
        public string ValueToFindRowAsId { get; set; }
        public string HeaderRowToReturn { get; set; }

    }
}

/*
 * Serialises records to CSV bytes in memory, using a CsvHelper class map chosen by type parameter.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.IO;

namespace Calrevel.Vallara.ImportExport
{
    public class WriteCsv
    {
        public static byte[] WriteCsvHeadersToMemory<T, TM>()
            where T : new()
            where TM : ClassMap
        {
            // Writes one default-constructed record, so the output holds the header row plus one
            // row of default values, not headers alone.
            var records = new List<T>() { new T() };
            return WriteCsvRecordsToMemory<T, TM>(records);
        }

        public static byte[] WriteCsvRecordsToMemory<T, TM>(IEnumerable<T> records)
            where TM : ClassMap
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                using (var streamWriter = new StreamWriter(memoryStream))
                using (var csvWriter = new CsvWriter(streamWriter))
                {
                    csvWriter.Configuration.RegisterClassMap<TM>();
                    csvWriter.WriteRecords(records);
                    // Pushes buffered text into the memory stream before it is copied; without it,
                    // ToArray could return missing or truncated output.
                    streamWriter.Flush();
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

// Stand-in for the maker's status-server client (ACELibrary.ContractManagement.Detailed.ContractMark), reading the status table from a DataSet XML file.
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace ACELibrary.ContractManagement.Detailed
{
    /// <summary>
    /// Status of contract marks. The connection names the status table: the "Data Source" of an SQL
    /// connection string, or the web address when Shared.UseWebServices is 1, is a DataSet XML file
    /// (path, file:// or http://localhost address) whose first table has the columns Contract,
    /// MarkTypeID (2 assembly, 3 part), GUID and the status columns.
    /// </summary>
    public class ContractMark
    {
        readonly string mConnection;

        public ContractMark(string user, string connection)
        {
            mConnection = connection;
        }

        /// <summary>Returns in Tables[0] the rows of the contract and mark type whose GUID is in the &lt;DataSet&gt;&lt;Item&gt;&lt;GUID&gt; list.</summary>
        public DataSet GetMarkStatusForTekla(string contract, byte markTypeID, string guidXml)
        {
            var guids = XDocument.Parse(guidXml).Descendants("GUID").Select(g => NormalGuid(g.Value)).ToList();
            var source = new DataSet();
            source.ReadXml(Location());
            var table = source.Tables[0];
            var result = table.Clone();
            foreach (DataRow row in table.Rows)
            {
                if (row["Contract"].ToString() == contract && Convert.ToInt32(row["MarkTypeID"]) == markTypeID
                    && guids.Contains(NormalGuid(row["GUID"].ToString())))
                    result.ImportRow(row);
            }
            var answer = new DataSet();
            answer.Tables.Add(result);
            return answer;
        }

        string Location()
        {
            if (Shared.UseWebServices == 1) return mConnection;
            foreach (var part in mConnection.Split(';'))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase)) return pair[1].Trim();
            }
            throw new ArgumentException("No Data Source in the connection string");
        }

        static string NormalGuid(string text)
        {
            Guid g;
            return Guid.TryParse(text, out g) ? g.ToString() : text;
        }
    }
}

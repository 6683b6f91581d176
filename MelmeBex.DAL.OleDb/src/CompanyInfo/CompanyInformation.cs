using System.Text;
using System.Data;
using System.Data.Common;

namespace MelmeBex.DAL.OleDb.CompanyInfo
{
    public class CompanyInformation : MelmeBex.DAL.Base.CompanyInfo.CompanyInformationBase
    {
        public override DataTable GetAll()
        {
            string sql = "SELECT * FROM CompanyInformation";
            return QueryHelper.ExecuteQuery(sql, "CompanyInformation");
        }

        public override bool Update(DataTable dataTable)
        {
            return QueryHelper.UpdateTable(dataTable, "CompanyInformation");
        }

        public override byte[] GetCompanyLogo()
        {
            DbConnection conn = ConnectionHelper.CreateConnection();
            DbCommand cmd = conn.CreateCommand();

            cmd.CommandText =
                "SELECT CompanyLogoLength, CompanyLogo FROM CompanyInformation";

            // Logo is copied in chunks of this size; a 250-byte logo reads 100, 100, then a
            // remaining 50.
            int length = 100;
            byte[] outbyte = new byte[length];
            long retval;
            // With no rows returned this 100-byte zero-filled array is the result.
            byte[] logo = new byte[length];
            long startIndex = 0;

            // SequentialAccess requires columns to be read in order, so the length in column 0
            // must be read before the logo bytes in column 1.
            using (DbDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
            {
                while (reader.Read())
                {
                    // Get the total length of the buffer
                    int bufferLength = reader.GetInt32(0);

                    // Set the logo array to the same size as the buffer
                    logo = new byte[bufferLength];

                    // Reset the starting byte for the new CompanyLogo.
                    startIndex = 0;

                    // Read bytes into outbyte[] and retaining the number of
                    // bytes returned.
                    retval = reader.GetBytes(1, startIndex, outbyte, 0, length);

                    // Continue reading and writing while there are bytes beyond the
                    // size of the buffer.
                    while (retval == length)
                    {
                        // A full chunk means more bytes may follow; for a logo that is an exact
                        // multiple, such as 200 bytes, the last read returns 0 and nothing remains
                        // to copy.
                        for (int ctr = 0; ctr < length; ctr++)
                        {
                            logo.SetValue(outbyte[ctr], startIndex + ctr);
                        }

                        startIndex += length;

                        retval = reader.GetBytes(1, startIndex, outbyte, 0, length);
                    }

                    // Write the remaining buffer.
                    for (int ctr = 0; ctr < retval; ctr++)
                    {
                        logo.SetValue(outbyte[ctr], startIndex + ctr);
                    }
                }

                reader.Close();
            }

            // With several rows each overwrites logo, so only the last row's image is returned.
            return logo;
        }
    }
}

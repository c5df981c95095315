/*
 * DataSet that also keeps the SQL text it was filled from, which CDatabase.Update reuses.
 */
namespace GARRAVIA.Database
{
    using System.Data;

    public class CDataSet : DataSet
    {
        // string
        public string SQLString { get; set; }

        // contructor
        public CDataSet()
            : base()
        {
        }


	}
}

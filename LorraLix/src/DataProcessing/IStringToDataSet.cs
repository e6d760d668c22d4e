/*
 * Contract for turning a single string input into a DataSet.
 */
using System.Data;

namespace LorraLix.DataProcessing
{
    public interface IStringToDataSet
    {
        DataSet Convert(string input);
    }
}

/*
 * Runs a database script file. It reads the file line by line, turns each non-empty line into one
 * request without parameters, and executes them all through the data accessor in a single call.
 * Each statement must therefore fit on one line. Read and execution errors are rethrown, and a
 * completed call always returns true.
 */
using LorraLix.DataAccess;


namespace SolraVik.Updater.Resources
{

    internal interface IDatabaseData
    {
        Task<bool> ProcessAsync(string filePath);

    }

    internal class DatabaseData : IDatabaseData
    {
        private readonly IDataAccessor _dataAccessor;


        public DatabaseData(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }


        public async Task<bool> ProcessAsync(string filePath)
        {
            try
            {
                #region get sql
                var _sqlString = File.ReadAllLines(filePath);

                var _sqlList = new List<DataRequest>();
                foreach (var _sql in _sqlString)
                {
                    // Only truly empty lines are skipped; a line of spaces still becomes a
                    // request.
                    if (_sql != "")
                    {
                        _sqlList.Add(new DataRequest(_sql, null, null));
                    }
                }
                #endregion

                await _dataAccessor.ExecuteAsync(_sqlList, "");
            }
            catch
            {
                throw;
            }

            return true;
        }

    }
}

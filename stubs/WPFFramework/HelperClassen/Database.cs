// Replacement of the vendor's database helpers (user settings, order ranges, CMS incidents) over PostgreSQL; the calculation helpers are plain stand-ins.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Npgsql;
using dorrono.Base;
using dorrono.Data;
using dorrono.Data.Model.Auftragsdaten;
using dorrono.Data.Model.Organizer;
using WPFFramework.Model.Calculation;

namespace WPFFramework.HelperClassen.Database
{
    public class DatabaseHelper
    {
        private readonly ISQLConnect _sqlConnect;

        public DatabaseHelper(ISQLConnect sqlConnect)
        {
            _sqlConnect = sqlConnect;
        }

        // USERS.CALCPRINCIPLE of that user, or an empty string.
        public string GetUserCalcPrinciple(string user)
        {
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT CALCPRINCIPLE FROM USERS WHERE NAME = @name", DataHelper.GetConnection(_sqlConnect)))
            {
                command.Parameters.AddWithValue("name", (object)user ?? DBNull.Value);
                return command.ExecuteScalar() as string ?? string.Empty;
            }
        }

        // PREFIX + NEXTNUMBER of the range, counting NEXTNUMBER up; null for an unknown or used-up range.
        public string GetNextOrderIdFromRange(string rangeId)
        {
            int id;
            if (!int.TryParse(rangeId?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                dorronoLogging.Log(CoderE.General, SeverityE.Error, "DatabaseHelper.GetNextOrderIdFromRange: range id is not a number: " + rangeId.ToStringWithQuotationMarks());
                return null;
            }

            string sql = "UPDATE ORDERRANGE SET NEXTNUMBER = NEXTNUMBER + 1 WHERE ID = @id AND NEXTNUMBER <= LASTNUMBER RETURNING PREFIX, NEXTNUMBER - 1";
            using (NpgsqlCommand command = new NpgsqlCommand(sql, DataHelper.GetConnection(_sqlConnect)))
            {
                command.Parameters.AddWithValue("id", id);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        dorronoLogging.Log(CoderE.General, SeverityE.Warning, string.Format(CultureInfo.InvariantCulture, "DatabaseHelper.GetNextOrderIdFromRange: range {0} is unknown or used up", id));
                        return null;
                    }
                    string prefix = reader.IsDBNull(0) ? string.Empty : reader.GetString(0);
                    return prefix + Convert.ToString(reader.GetValue(1), CultureInfo.InvariantCulture);
                }
            }
        }

        // Clears CHECKFLAG of the collection's orders; returns the number of orders changed.
        public int ResetTheOrderCheckFlag(ProadminCollection collection)
        {
            using (NpgsqlCommand command = new NpgsqlCommand("UPDATE PROADMIN SET CHECKFLAG = 0 WHERE ID = ANY(@ids)", DataHelper.GetConnection(_sqlConnect)))
            {
                command.Parameters.AddWithValue("ids", collection.GetimosDataCollection().Select(order => order.ID).ToArray());
                int rows = command.ExecuteNonQuery();
                foreach (Proadmin order in collection.GetimosDataCollection().Cast<Proadmin>())
                {
                    order.CHECKFLAG = 0;
                }
                return rows;
            }
        }

        // Deletes the CMS incidents of that order; returns their number.
        public int DeleteDependingIncidentOrderObjects(string orderName, int orderId)
        {
            using (NpgsqlCommand command = new NpgsqlCommand("DELETE FROM CMSINCIDENT WHERE ORDER_ID = @id", DataHelper.GetConnection(_sqlConnect)))
            {
                command.Parameters.AddWithValue("id", orderId);
                int rows = command.ExecuteNonQuery();
                dorronoLogging.Log(CoderE.General, SeverityE.Info, string.Format(CultureInfo.InvariantCulture, "DatabaseHelper.DeleteDependingIncidentOrderObjects: {0} incidents of order {1} ({2}) deleted", rows, orderId, orderName));
                return rows;
            }
        }

        // Plain stand-in: the calculation flag belongs to the price calculation, which is behind the licence.
        public void RetsetCalculationFlag(int orderId)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "DatabaseHelper.RetsetCalculationFlag: stand-in, order " + orderId.ToString(CultureInfo.InvariantCulture));
        }
    }
}

namespace WPFFramework.HelperClassen.Calculation
{
    public class IncidentDatabaseHelper
    {
        private readonly ISQLConnect _sqlConnect;

        public IncidentDatabaseHelper(ISQLConnect sqlConnect)
        {
            _sqlConnect = sqlConnect;
        }

        // Records one incident for each order with CMS_Process 1 that has none yet and sets its CHECKFLAG; returns the number recorded.
        // The picture path and the flags are not used here.
        public int CheckAllOrdersForNewElements(ProadminCollection collection, string picturePath, bool firstFlag, bool calculationAvailable, bool noPlan, string userCalcPrinciple, bool lastFlag)
        {
            NpgsqlConnection connection = DataHelper.GetConnection(_sqlConnect);
            int recorded = 0;
            using (NpgsqlTransaction transaction = connection.BeginTransaction())
            {
                foreach (Proadmin order in collection.GetimosDataCollection().Cast<Proadmin>().Where(o => o.CMS_Process == 1))
                {
                    string insert = "INSERT INTO CMSINCIDENT (ORDER_ID, ORDER_NAME, CALCPRINCIPLE, CREATED) SELECT @id, @name, @principle, LOCALTIMESTAMP "
                        + "WHERE NOT EXISTS (SELECT 1 FROM CMSINCIDENT WHERE ORDER_ID = @id)";
                    using (NpgsqlCommand command = new NpgsqlCommand(insert, connection, transaction))
                    {
                        command.Parameters.AddWithValue("id", order.ID);
                        command.Parameters.AddWithValue("name", (object)order.NAME ?? DBNull.Value);
                        command.Parameters.AddWithValue("principle", (object)userCalcPrinciple ?? DBNull.Value);
                        recorded += command.ExecuteNonQuery();
                    }
                    using (NpgsqlCommand command = new NpgsqlCommand("UPDATE PROADMIN SET CHECKFLAG = 1 WHERE ID = @id", connection, transaction))
                    {
                        command.Parameters.AddWithValue("id", order.ID);
                        command.ExecuteNonQuery();
                    }
                    order.CHECKFLAG = 1;
                }
                transaction.Commit();
            }
            dorronoLogging.Log(CoderE.General, SeverityE.Info, string.Format(CultureInfo.InvariantCulture, "IncidentDatabaseHelper.CheckAllOrdersForNewElements: {0} incidents recorded", recorded));
            return recorded;
        }

        // Plain stand-in: order steps belong to the price calculation, which is behind the licence.
        public void CheckAllOrdersForOrderSteps(ProadminCollection collection, bool flag, string userCalcPrinciple)
        {
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "IncidentDatabaseHelper.CheckAllOrdersForOrderSteps: stand-in");
        }

        // Deletes the incidents whose order no longer exists; returns their number.
        public int CheckForCorruptedData()
        {
            string sql = "DELETE FROM CMSINCIDENT WHERE NOT EXISTS (SELECT 1 FROM PROADMIN WHERE PROADMIN.ID = CMSINCIDENT.ORDER_ID)";
            using (NpgsqlCommand command = new NpgsqlCommand(sql, DataHelper.GetConnection(_sqlConnect)))
            {
                int rows = command.ExecuteNonQuery();
                dorronoLogging.Log(CoderE.General, SeverityE.Info, string.Format(CultureInfo.InvariantCulture, "IncidentDatabaseHelper.CheckForCorruptedData: {0} incidents without order deleted", rows));
                return rows;
            }
        }
    }

    // Plain stand-in of the calculation's database access (behind the licence check, never reached here).
    public class CalculationDatabaseHelper
    {
        public CalculationDatabaseHelper(ISQLConnect sqlConnect)
        {
        }

        public CalcSheme GetCalcShemeForOrder(int orderId)
        {
            return null;
        }

        public ObservableCollection<CheckArticleItemModel> GetAtrticlesForArticleCalc(string orderName, int orderId)
        {
            return new ObservableCollection<CheckArticleItemModel>();
        }

        public int UpdateArticleCatalogPrice(int dorronoId, string orderName, double price)
        {
            return 0;
        }
    }

    // Plain stand-in of the price calculation engine (behind the licence check, never reached here).
    public class InterfaceCalculation
    {
        public InterfaceCalculation(string orderName)
        {
        }

        public int CalculatePriceForOrderDLL()
        {
            return 0;
        }

        public void UnloadLib()
        {
        }

        // The articles come back as given: no prices are calculated.
        public ObservableCollection<CheckArticleItemModel> CalculateArticleCatalogPrice(ObservableCollection<CheckArticleItemModel> articles)
        {
            return articles ?? new ObservableCollection<CheckArticleItemModel>();
        }

        public double GetArticlePriceWebRequest(string url, string pVarString, string customerId)
        {
            return 0;
        }
    }
}

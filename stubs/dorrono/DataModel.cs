// Replacement of the vendor's table models (orders, users, calculation schemes) over PostgreSQL; SQLFieldInfoService, CmsIncidentAdress and the *DataMem services are plain stand-ins.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Npgsql;

namespace dorrono.Data.Model
{
    public class SQLFieldInfoService
    {
    }
}

namespace dorrono.Data.Model.Auftragsdaten
{
    public interface IProadmin
    {
        int ID { get; }
        string NAME { get; }
        int CMS_Process { get; }
        int CHECKFLAG { get; }
    }

    // One order: a row of PROADMIN.
    public class Proadmin : DorronoDataBase, IProadmin
    {
        public Proadmin(ISQLConnect sqlConnect)
            : base(sqlConnect, "PROADMIN")
        {
        }

        public int ID { get; set; }

        public string NAME { get; set; }

        public int TYPE { get; set; }

        public int CMS_Process { get; set; }

        public int CHECKFLAG { get; set; }
    }

    public class ProadminCollection
    {
        private readonly ISQLConnect _sqlConnect;
        private readonly List<Proadmin> _orders = new List<Proadmin>();

        public ProadminCollection(ISQLConnect sqlConnect)
        {
            _sqlConnect = sqlConnect;
        }

        // Loads the order with that ID; returns the number of orders in the collection.
        public int FillimosInfoCollectionDirect(int orderId)
        {
            _orders.Clear();
            Proadmin order = new Proadmin(_sqlConnect);
            if (order.Read(new WhereTemplate { ID = "ID", Value = orderId }) > 0)
            {
                _orders.Add(order);
            }
            return _orders.Count;
        }

        public IEnumerable<IProadmin> GetimosDataCollection()
        {
            return _orders;
        }
    }
}

namespace dorrono.Data.Model.Organizer
{
    // One calculation scheme: a row of CALCSHEME.
    public class CalcSheme : DorronoDataBase
    {
        public CalcSheme(ISQLConnect sqlConnect)
            : base(sqlConnect, "CALCSHEME")
        {
        }

        public int ID { get; set; }

        public string NAME { get; set; }

        public int InitPriceMode { get; set; }
    }

    // Plain stand-in: the customer address of an order is not kept here.
    public class CmsIncidentAdress
    {
        public CmsIncidentAdress(ISQLConnect sqlConnect)
        {
        }

        public string GetCustomerIDForOrder(ISQLConnect sqlConnect, string orderName)
        {
            return null;
        }
    }
}

namespace dorrono.Data.Model.Basisdaten
{
    // One user: a row of USERS, read by NAME; a user without a row keeps Rights 2.
    public class Users : DorronoDataBase
    {
        public Users(ISQLConnect sqlConnect)
            : base(sqlConnect, "USERS")
        {
            Rights = 2;
        }

        public string NAME { get; set; }

        public int Rights { get; set; }

        public int Principle_Id { get; set; }

        public int Range_Id { get; set; }

        public string CalcPrinciple { get; set; }

        public int Read(string userName)
        {
            return Read(new WhereTemplate { ID = "NAME", Value = userName });
        }
    }

    public interface IUsersGroupAttribute
    {
        string Attribute { get; }
        string AttributeValue { get; }
    }

    public class UsersGroupAttribute : IUsersGroupAttribute
    {
        public string Attribute { get; set; }

        public string AttributeValue { get; set; }
    }

    public interface IUsersGroupAttributeCollection
    {
        IEnumerable<IUsersGroupAttribute> GetimosDataCollection();
    }

    // The USERSGROUPATTRIBUTE rows of one principle.
    public class UsersGroupAttributeCollection : IUsersGroupAttributeCollection
    {
        private readonly ISQLConnect _sqlConnect;
        private readonly int _principleId;

        public UsersGroupAttributeCollection(ISQLConnect sqlConnect, int principleId)
        {
            _sqlConnect = sqlConnect;
            _principleId = principleId;
        }

        public IEnumerable<IUsersGroupAttribute> GetimosDataCollection()
        {
            List<IUsersGroupAttribute> attributes = new List<IUsersGroupAttribute>();
            string sql = "SELECT ATTRIBUTE, ATTRIBUTEVALUE FROM USERSGROUPATTRIBUTE WHERE PRINCIPLE_ID = @principle ORDER BY ATTRIBUTE";
            using (NpgsqlCommand command = new NpgsqlCommand(sql, DataHelper.GetConnection(_sqlConnect)))
            {
                command.Parameters.AddWithValue("principle", _principleId);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        attributes.Add(new UsersGroupAttribute
                        {
                            Attribute = reader.IsDBNull(0) ? null : reader.GetString(0),
                            AttributeValue = reader.IsDBNull(1) ? null : reader.GetString(1)
                        });
                    }
                }
            }
            return attributes;
        }
    }
}

namespace dorrono.Data.Model.Report
{
    public class BomlistParameters
    {
        public string CurrentOrder { get; set; }

        public ObservableCollection<Auftragsdaten.Proadmin> CurrentOrderList { get; set; }

        public int ProjectID { get; set; }

        public bool ImosFlag { get; set; }
    }
}

namespace dorrono.Data.Services.Data.Mem.Constraints
{
    public interface IArticleXmlAttrNamesDataMem
    {
    }

    public interface IConditionsAttrNameDataMem
    {
    }

    public interface IConditionsAttrValueTransDataMem
    {
    }

    public interface IConditionsAttrVisibilityDataMem
    {
    }
}

namespace dorrono.Data.Services.Data.Mem
{
    public class ArticleXmlAttrNamesDataMem : Constraints.IArticleXmlAttrNamesDataMem
    {
    }

    public class ConditionsAttrNameDataMem : Constraints.IConditionsAttrNameDataMem
    {
    }

    public class ConditionsAttrValueTransDataMem : Constraints.IConditionsAttrValueTransDataMem
    {
    }

    public class ConditionsAttrVisibilityDataMem : Constraints.IConditionsAttrVisibilityDataMem
    {
    }
}

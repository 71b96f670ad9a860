// Stand-in for the Carpa framework's pager data sources: a query that a grid shows one page at a time.
using System;
using System.Collections.Generic;
using System.Data;

namespace Carpa.Web.Script
{
    public class SqlPagerParams
    {
        public string SelectClause { get; set; }
    }

    public interface ISqlPagerDataAfterSelect
    {
        void AfterSelect(DbHelper dbHelper, SqlPagerParams pagerParams, IHashObjectList list);
    }

    public class SummaryItemCollection : List<string>
    {
    }

    /// <summary>What the page view asks of every pager data source.</summary>
    public interface IPagerDataSource
    {
        int GetCount();
        object GetItemList(int first, int count);
    }

    public abstract class PagerDataSourceBase : IPagerDataSource
    {
        protected readonly string connectionString;

        protected PagerDataSourceBase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbHelper CreateDbHelper()
        {
            return new DbHelper(connectionString, true);
        }

        public abstract int GetCount();

        public abstract object GetItemList(int first, int count);
    }

    /// <summary>Pages the rows of the select clause that DoPrepare sets.</summary>
    public abstract class SqlPagerDataSourceBase : PagerDataSourceBase
    {
        protected SqlPagerDataSourceBase(string connectionString) : base(connectionString) { }

        protected abstract void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams);

        public virtual void AddSummaryItems(SummaryItemCollection items)
        {
        }

        public override int GetCount()
        {
            using (DbHelper dbHelper = CreateDbHelper())
            {
                SqlPagerParams pagerParams = new SqlPagerParams();
                DoPrepare(dbHelper, pagerParams);
                return dbHelper.ExecuteIntSQL("select count(*) from (" + pagerParams.SelectClause + ") pagercount");
            }
        }

        public override object GetItemList(int first, int count)
        {
            using (DbHelper dbHelper = CreateDbHelper())
            {
                SqlPagerParams pagerParams = new SqlPagerParams();
                DoPrepare(dbHelper, pagerParams);
                IHashObjectList list = dbHelper.Select(string.Format("{0} limit {1},{2}", pagerParams.SelectClause, first, count));
                ISqlPagerDataAfterSelect after = this as ISqlPagerDataAfterSelect;
                if (after != null)
                    after.AfterSelect(dbHelper, pagerParams, list);
                return list;
            }
        }
    }

    /// <summary>Query values by name; the page view fills them from request values of the same names.</summary>
    public abstract class SqlPagerDataSource : SqlPagerDataSourceBase
    {
        protected IHashObject queryParams = new HashObject();

        protected SqlPagerDataSource(string connectionString) : base(connectionString) { }

        public IHashObject QueryParams
        {
            get { return queryParams; }
        }
    }

    public abstract class SqlPagerDataSource<T> : SqlPagerDataSourceBase where T : new()
    {
        protected T queryParams = new T();

        protected SqlPagerDataSource(string connectionString) : base(connectionString) { }
    }

    /// <summary>Pages the rows of the table that DoQuery makes.</summary>
    public abstract class DbPagerDataSource<T> : PagerDataSourceBase where T : new()
    {
        protected T queryParams = new T();

        protected DbPagerDataSource(string connectionString) : base(connectionString) { }

        protected abstract DataTable DoQuery(DbHelper dbHelper);

        DataTable Query()
        {
            using (DbHelper dbHelper = CreateDbHelper())
                return DoQuery(dbHelper);
        }

        public override int GetCount()
        {
            return Query().Rows.Count;
        }

        public override object GetItemList(int first, int count)
        {
            DataTable table = Query();
            HashObjectList list = new HashObjectList();
            for (int i = first; i < table.Rows.Count && i < first + count; i++)
                list.Add(PageView.ToHashObject(table.Rows[i]));
            return list;
        }
    }
}

/*
 * Pages customer feedback rows with isdeleted=0, newest first, through SqlPagerDataSource. Each
 * returned page then gets display fields: a digest shortened to 50, the customer logo URL and a
 * product name. All rows of one page share one DbHelper for the logo lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carpa.Web.Script;
using MisaLio.File;

namespace MisaLio.Other
{
    /// <summary>
    /// CustomerfbDataSource 的摘要说明
    /// </summary>
    public class CustomerfbDataSource : SqlPagerDataSource
    {
        public CustomerfbDataSource() : base(AppUtils.ConnectionString)
        {
           
        }
      
        /// <summary>
        /// Only the SELECT and its ordering are supplied here.
        /// </summary>
        protected override void DoPrepare(Carpa.Web.Script.DbHelper dbHelper, Carpa.Web.Script.SqlPagerParams pagerParams)
        {

                pagerParams.SelectClause =
                    @"select *  from customerfeedbacks where isdeleted=0  order by addtime desc";


        }

        public override object GetItemList(int first, int count)
        {
            // The cast requires the base result to be a HashObjectList and throws otherwise.
            HashObjectList hoList = (HashObjectList)base.GetItemList(first, count);
            
            using (DbHelper dbHelper = CreateDbHelper())
            {
                for (int i = 0; i < hoList.Count; i++)
                {
                    IHashObject ho = hoList[i];

                    ho["limitdisgest"] = AppUtils.GetShortString(ho["digest"].ToString(), 50);
                    // Uses the second element returned by FileHelper.GetFileUrl for the logo file
                    // id, with its first two characters removed.
                    ho["cimage"] = FileHelper.GetFileUrl(dbHelper,Convert.ToUInt64(ho["customerlogo"]))[1].Remove(0, 2);

                    // productid values 1 through 7 map to fixed display names; any other value,
                    // including 0, gets the unknown-product label.
                    ulong pid = Convert.ToUInt64(ho["productid"]);
                    if (pid == 1)
                    {
                        ho["pname"] = "在线进销存G3";
                    }
                    else if (pid == 2)
                    {
                        ho["pname"] = "在线进销存G5";
                    }
                    else if (pid == 3)
                    {
                        ho["pname"] = "在线进销存E3";
                    }
                    else if (pid == 4)
                    {
                        ho["pname"] = "在线进销存G5";
                    }
                    else if (pid == 5)
                    {
                        ho["pname"] = "G3网店版";
                    }
                    else if (pid == 6)
                    {
                        ho["pname"] = "旺店助手";
                    }
                    else if (pid == 7)
                    {
                        ho["pname"] = "G5网店版";
                    }
                    else
                    {
                        ho["pname"] = "未知产品";
                    }

                    
                    
                }
            }
           
            return hoList;
        }
    }
}

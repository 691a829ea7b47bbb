/*
 * Server calls for materials: each builds a JSON request with ab_id from Config, posts it through
 * Http.PostJsonData and unwraps the reply; GetMatStoAmount adds house_id and material_id from its
 * argument.
 */
using System;
using Newtonsoft.Json.Linq;

namespace 电子秤.bll
{
    /// <summary>
    /// 物料
    /// </summary>
    public class Material
    {
        /// <summary>
        /// 查询物料在仓库的库存: 参数 house_id, material_id; 返回含 sto_amount 的对象, 没有库存时为空对象
        /// </summary>
        public JObject GetMatStoAmount(JObject par)
        {
            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            reqdata["house_id"] = par["house_id"];
            reqdata["material_id"] = par["material_id"];
            JObject result = Http.PostJsonData("sto/stock/getMatStoAmount", reqdata.ToString());
            // Any flag other than "0" becomes an ApplicationException carrying the server's msg.
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            return result["val"] as JObject;
        }

        /// <summary>
        /// 当前账套的物料列表
        /// </summary>
        public JArray GetMaterials()
        {
            JObject reqdata = new JObject();
            reqdata["ab_id"] = Config.GetConfig("ab_id");
            JObject result = Http.PostJsonData("sto/material/select", reqdata.ToString());
            if (result["flag"].ToString() != "0")
            {
                throw new ApplicationException(result["msg"].ToString());
            }
            // The list sits under val.vals; a vals value that is not an array gives null.
            return result["val"]["vals"] as JArray;
        }
    }
}

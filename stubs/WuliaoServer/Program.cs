// Stand-in for the 物料管家 web API server (it can't be had here): an HttpListener on 127.0.0.1
// that keeps its data in memory, loaded from a JSON seed file, and answers each path the terminal
// calls with real work on that data. Usage: WuliaoServer.exe <port> [seed.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WuliaoServer
{
    public class Program
    {
        private readonly JObject data;
        private readonly Dictionary<string, string> currentTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, Func<JObject, string, JToken>> routes;

        public Program(JObject seed)
        {
            data = seed;
            foreach (string coll in new[] { "deliverstock", "directsale", "orderdelivery" })
            {
                foreach (JObject bill in Coll(coll))
                {
                    string day = DateTime.Today.AddDays((int)bill["day_offset"]).ToString("yyyy-MM-dd");
                    bill["do_date"] = day;
                    bill["arrive_date"] = day;
                }
            }
            routes = new Dictionary<string, Func<JObject, string, JToken>>
            {
                { "base/user/loginByUP", LoginOrRegister },
                { "base/user/createToken", (r, t) => CreateToken(r) },
                { "sto/accountBook/select", (r, t) => new JArray(Coll("accountBooks").Where(b => (string)b["enterprise_id"] == (string)UserOfToken(t)["enterprise_id"]).Select(b => new JObject { { "id", b["id"] }, { "name", b["name"] } })) },
                { "sto/dept/select", (r, t) => Page(Coll("depts").Where(d => (string)d["ab_id"] == (string)r["ab_id"] && ((string)r["type"] == "area") == ((string)d["type"] == "区域"))) },
                { "sto/salebill/import2", (r, t) => ImportSaleBill(r) },
                { "sto/salebill/selectNotDataForDayByStore", (r, t) => DaysWithoutReport(r) },
                { "sto/apiconfig/getApiInfo", (r, t) => new JObject { { "appid", Book(r)["appid"] }, { "appkey", Book(r)["appkey"] } } },
                { "sto/dzc/selectVersion", (r, t) => Book(r)["version"] },
                { "sto/dzc/createApply", (r, t) => CreateApply(r) },
                { "sto/dzc/selectActivationCode", (r, t) => { throw new ApiError("1", "激活码不存在，请联系管理员"); } },
                { "sto/deliverstock/select", (r, t) => SelectBills("deliverstock", r, t, b => Match(b, "out_house_id", r) && Match(b, "in_house_id", r) && InDays(b, "do_date", r["start_date"], r["end_date"])) },
                { "sto/deliverstock/queryAccepting", (r, t) => QueryAccepting(r) },
                { "sto/deliveryprice/getLastShippingPrice", (r, t) => LastShippingPrice(r) },
                { "sto/deliverstock/update", (r, t) => UpdateBill("deliverstock", r) },
                { "sto/deliverstock/saveitem", (r, t) => SaveItem("deliverstock", r) },
                { "sto/directsale/select", (r, t) => SelectBills("directsale", r, t, b => Match(b, "house_id", r) && Match(b, "supplier_id", r) && InDays(b, "do_date", r["start_date"], r["end_date"])) },
                { "sto/directsale/getSalePrice", (r, t) => SalePrice(r) },
                { "sto/directsale/saveitem", (r, t) => SaveItem("directsale", r) },
                { "sto/directsale/update", (r, t) => UpdateBill("directsale", r) },
                { "order/delivery/newselectForRestP2", (r, t) => SelectBills("orderdelivery", r, t, b => Match(b, "house_id", r) && InDays(b, "arrive_date", r["begin_date"], r["end_date"])) },
                { "order/delivery/selectDetails", (r, t) => Bill("orderdelivery", (string)r["id"]) },
                { "order/delivery/queryInStockAndDeliveryId", (r, t) => QueryInStock(r) },
                { "order/delivery/newconfirmItem", (r, t) => ConfirmItem(r) },
                { "order/delivery/newConfirmBill", (r, t) => ConfirmBill(r) },
                { "order/delivery/createInstock", (r, t) => CreateInstock(r) },
                { "sto/material/select", (r, t) => Page(Coll("materials").Where(m => (string)m["ab_id"] == (string)r["ab_id"])) },
                { "sto/stock/getMatStoAmount", (r, t) => MatStoAmount(r) },
            };
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string seedFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            Program server = new Program(JObject.Parse(File.ReadAllText(seedFile, Encoding.UTF8)));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("物料管家 stand-in listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(server.Handle(context.Request.Url.AbsolutePath.TrimStart('/'), body, context.Request.Headers["Token"]).ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>Answers one request: {"flag":"0","msg":"","val":…} or a non-zero flag with a message.</summary>
        public JObject Handle(string path, string body, string token)
        {
            Func<JObject, string, JToken> route;
            if (!routes.TryGetValue(path, out route))
                return new JObject { { "flag", "404" }, { "msg", "接口不存在:" + path }, { "val", null } };
            try
            {
                lock (data)
                {
                    JObject request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                    return new JObject { { "flag", "0" }, { "msg", "" }, { "val", route(request, token ?? "") } };
                }
            }
            catch (ApiError e)
            {
                return new JObject { { "flag", e.Flag }, { "msg", e.Message }, { "val", null } };
            }
        }

        private class ApiError : Exception
        {
            public ApiError(string flag, string message) : base(message) { Flag = flag; }
            public string Flag { get; private set; }
        }

        private JArray Coll(string name)
        {
            if (data[name] == null) data[name] = new JArray();
            return (JArray)data[name];
        }

        private static JObject Page(IEnumerable<JToken> rows)
        {
            JArray vals = new JArray(rows.Select(r => r.DeepClone()));
            return new JObject { { "vals", vals }, { "total", vals.Count } };
        }

        private static string Require(JObject r, string name)
        {
            string value = (string)r[name];
            if (string.IsNullOrEmpty(value))
                throw new ApiError("1", "参数缺失,参数名：" + name);
            return value;
        }

        private static bool Match(JToken bill, string field, JObject r)
        {
            string wanted = (string)r[field];
            return string.IsNullOrEmpty(wanted) || (string)bill[field] == wanted;
        }

        private static bool InDays(JToken bill, string field, JToken start, JToken end)
        {
            string day = (string)bill[field];
            return (string.IsNullOrEmpty((string)start) || string.CompareOrdinal(day, (string)start) >= 0)
                && (string.IsNullOrEmpty((string)end) || string.CompareOrdinal(day, (string)end) <= 0);
        }

        private JObject Book(JObject r)
        {
            JObject book = (JObject)Coll("accountBooks").FirstOrDefault(b => (string)b["id"] == (string)r["ab_id"]);
            if (book == null)
                throw new ApiError("1", "账套不存在");
            return book;
        }

        private JObject UserOfToken(string token)
        {
            string userId = currentTokens.Where(p => p.Value == token).Select(p => p.Key).FirstOrDefault();
            if (userId == null)
                throw new ApiError("-20", "帐号已在其他地方登录");
            return (JObject)Coll("users").First(u => (string)u["id"] == userId);
        }

        private JToken LoginOrRegister(JObject r, string token)
        {
            JArray users = Coll("users");
            if (r["no"] != null)
            {
                string no = Require(r, "no");
                if (users.Any(u => (string)u["account"] == no))
                    throw new ApiError("1", "账号已存在");
                JObject user = new JObject { { "id", Guid.NewGuid().ToString("N") }, { "account", no }, { "name", r["name"] }, { "phone", no }, { "pwd", LoginPassword((string)r["pwd"]) }, { "enterprise_id", "" }, { "enterprise_name", "" } };
                users.Add(user);
                return user["id"];
            }
            JObject found = (JObject)users.FirstOrDefault(u => ((string)u["account"] == (string)r["account"] || (string)u["phone"] == (string)r["phone"]) && (string)u["pwd"] == (string)r["pwd"]);
            if (found == null)
                throw new ApiError("1", "账号或密码错误");
            JObject val = (JObject)found.DeepClone();
            val.Remove("pwd");
            return val;
        }

        /// <summary>A registered password as Account.Login sends it: Account.MD5 of it with Login's salt strings as they stand.</summary>
        private static string LoginPassword(string pwd)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes("PASSWORD_SALT_PREFIX" + pwd + "PASSWORD_SALT_SUFFIX"))).Replace("-", "");
        }

        private JToken CreateToken(JObject r)
        {
            string empid = Require(r, "empid");
            if (!Coll("users").Any(u => (string)u["id"] == empid))
                throw new ApiError("1", "用户不存在");
            string token = Guid.NewGuid().ToString("N");
            currentTokens[empid] = token;
            return token;
        }

        private JToken ImportSaleBill(JObject r)
        {
            JObject book = (JObject)Coll("accountBooks").FirstOrDefault(b => (string)b["appid"] == (string)r["appid"] && (string)b["appkey"] == (string)r["appkey"]);
            if (book == null)
                throw new ApiError("1", "appid或appkey错误");
            JToken shop = Coll("depts").FirstOrDefault(d => (string)d["ab_id"] == (string)book["id"] && (string)d["name"] == (string)r["shop_name"]);
            if (shop == null)
                throw new ApiError("1", "门店不存在:" + r["shop_name"]);
            if (string.IsNullOrEmpty((string)r["mac_id"]))
                r["mac_id"] = shop["mac_id"];
            Require(r, "mac_id");
            Require(r, "do_date");
            JArray reports = Coll("saleReports");
            foreach (JToken old in reports.Where(s => (string)s["shop_id"] == (string)shop["id"] && (string)s["do_date"] == (string)r["do_date"]).ToList())
                old.Remove();
            JObject report = (JObject)r.DeepClone();
            report["id"] = Guid.NewGuid().ToString("N");
            report["shop_id"] = shop["id"];
            reports.Add(report);
            return report["id"];
        }

        /// <summary>The days of the week that ends on do_date for which the store has no sales report.</summary>
        private JToken DaysWithoutReport(JObject r)
        {
            DateTime end = DateTime.Parse(Require(r, "do_date"));
            string shopId = Require(r, "shop_id");
            HashSet<string> reported = new HashSet<string>(Coll("saleReports").Where(s => (string)s["shop_id"] == shopId).Select(s => (string)s["do_date"]));
            return new JArray(Enumerable.Range(0, 7).Select(i => end.AddDays(i - 6).ToString("yyyy-MM-dd")).Where(d => !reported.Contains(d)));
        }

        private JToken CreateApply(JObject r)
        {
            Require(r, "mac_id");
            Require(r, "ent_id");
            JObject apply = (JObject)r.DeepClone();
            apply["id"] = Guid.NewGuid().ToString("N");
            Coll("applies").Add(apply);
            return apply["id"];
        }

        private JObject Bill(string coll, string id)
        {
            JObject bill = (JObject)Coll(coll).FirstOrDefault(b => (string)b["id"] == id);
            if (bill == null)
                throw new ApiError("1", "单据不存在");
            return bill;
        }

        private JToken SelectBills(string coll, JObject r, string token, Func<JToken, bool> filter)
        {
            if (!string.IsNullOrEmpty((string)r["id"]))
                return Bill(coll, (string)r["id"]).DeepClone();
            UserOfToken(token);
            JObject page = Page(Coll(coll).Where(b => (string)b["ab_id"] == (string)r["ab_id"] && filter(b)).OrderBy(b => (string)b["no"]));
            foreach (JObject bill in page["vals"])
                bill.Remove("details");
            return page;
        }

        private JToken UpdateBill(string coll, JObject r)
        {
            JObject bill = Bill(coll, Require(r, "id"));
            foreach (JProperty p in r.Properties().Where(p => p.Name != "details" && p.Name != "flag"))
                bill[p.Name] = p.Value.DeepClone();
            return bill["id"];
        }

        private JToken SaveItem(string coll, JObject r)
        {
            JObject bill = Bill(coll, Require(r, "bill_id"));
            JArray details = (JArray)bill["details"];
            JObject item = (JObject)details.FirstOrDefault(d => (string)d["id"] == (string)r["id"] && !string.IsNullOrEmpty((string)r["id"]));
            if (item == null)
            {
                item = new JObject { { "id", Guid.NewGuid().ToString("N") } };
                details.Add(item);
            }
            foreach (JProperty p in r.Properties().Where(p => p.Name != "id" && p.Name != "ab_id"))
                item[p.Name] = p.Value.DeepClone();
            return item["id"];
        }

        private JToken QueryAccepting(JObject r)
        {
            JObject bill = Bill("deliverstock", Require(r, "bill_id"));
            return new JObject { { "bill_id", bill["id"] }, { "audit_state", bill["audit_state"] }, { "is_accepting", (string)bill["audit_state"] == "审核" } };
        }

        private JToken LastShippingPrice(JObject r)
        {
            string material = Require(r, "material_id");
            var last = Coll("deliverstock")
                .Where(b => (string)b["ab_id"] == (string)r["ab_id"] && (string)b["in_house_id"] == (string)r["house_id"] && Match(b, "out_house_id", r))
                .SelectMany(b => b["details"].Where(d => (string)d["material_id"] == material).Select(d => new { Bill = b, Line = d }))
                .OrderByDescending(x => (string)x.Bill["do_date"]).ThenByDescending(x => (string)x.Bill["no"]).FirstOrDefault();
            if (last == null)
                return new JObject();
            return new JObject { { "material_id", material }, { "sto_price", last.Line["sto_price"] }, { "do_date", last.Bill["do_date"] }, { "bill_no", last.Bill["no"] } };
        }

        private JToken SalePrice(JObject r)
        {
            JToken price = Coll("salePrices").FirstOrDefault(p => (string)p["ab_id"] == (string)r["ab_id"] && (string)p["material_id"] == (string)r["material_id"]
                && Match(p, "house_id", r) && Match(p, "merchant_id", r));
            return price == null ? new JObject() : new JObject { { "material_id", price["material_id"] }, { "price", price["price"] } };
        }

        private JToken MatStoAmount(JObject r)
        {
            JToken stock = Coll("stock").FirstOrDefault(s => (string)s["ab_id"] == (string)r["ab_id"] && (string)s["house_id"] == (string)r["house_id"] && (string)s["material_id"] == (string)r["material_id"]);
            return stock == null ? new JObject() : new JObject { { "material_id", stock["material_id"] }, { "sto_amount", stock["sto_amount"] } };
        }

        private JToken QueryInStock(JObject r)
        {
            JObject bill = Bill("orderdelivery", Require(r, "bill_id"));
            return new JObject { { "bill_id", bill["id"] }, { "instock_id", bill["instock_id"] }, { "delivery_id", bill["delivery_id"] } };
        }

        private JToken ConfirmItem(JObject r)
        {
            string id = Require(r, "id");
            JObject line = (JObject)Coll("orderdelivery").SelectMany(b => b["details"]).FirstOrDefault(d => (string)d["id"] == id);
            if (line == null)
                throw new ApiError("1", "明细不存在");
            line["confirm_amount"] = r["amount"] ?? line["amount"];
            line["is_confirm"] = 1;
            line["a_date"] = r["a_date"];
            return line["id"];
        }

        private JToken ConfirmBill(JObject r)
        {
            JObject bill = Bill("orderdelivery", Require(r, "id"));
            if (bill["details"].Any(d => (int)d["is_confirm"] != 1))
                throw new ApiError("1", "还有未确认的明细");
            bill["audit_state"] = "已确认";
            return bill["id"];
        }

        private JToken CreateInstock(JObject r)
        {
            JObject bill = Bill("orderdelivery", Require(r, "id"));
            if (!string.IsNullOrEmpty((string)bill["instock_id"]))
                throw new ApiError("1", "已生成入库单");
            if ((string)bill["audit_state"] != "已确认")
                throw new ApiError("1", "单据未确认，不能入库");
            bill["instock_id"] = "RK" + Guid.NewGuid().ToString("N").Substring(0, 8);
            return bill["instock_id"];
        }
    }
}

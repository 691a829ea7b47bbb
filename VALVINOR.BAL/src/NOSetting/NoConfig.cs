/*
 * Data access for numbering rules: it reads the Sys_NoConfig table keyed by Name through
 * DBHelper.Default, with IsAuto turned off.
 */
using VALVINOR.Data;

namespace VALVINOR.BAL.NOSetting
{
    public class NoConfig : VALVINOR.BAL.HandlerOneBAL
    {
        protected override TableHandler CreateTableHandler()
        {
            TableHandler handler = new TableHandler("Sys_NoConfig", "Name", DBHelper.Default);
            handler.IsAuto = false;
            return handler;
        }
        
    }
}

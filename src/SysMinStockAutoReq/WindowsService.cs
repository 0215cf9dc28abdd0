/*
 * Runs as a Windows service that, about every five seconds, looks for active stock items whose
 * stock on hand plus open orders and outstanding requests has fallen below their minimum, and
 * writes one request document with an item line for each. OnStart prepares SRVLib and starts the
 * timer, and each tick switches the timer off, runs insertRequest and switches it back on.
 * insertRequest builds the header and item rows against empty copies of the REQUEST and
 * REQUESTITEM tables and inserts them in one transaction, which is rolled back on any exception.
 * Pause, continue and stop share the stopped flag with the tick handler.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

namespace SysMinStockAutoReq
{
    public class WindowsService : ServiceBase
    {
        /// <summary>
        /// Drives insertRequest; created in OnStart and set to null in OnStop.
        /// </summary>
        System.Timers.Timer timer;
        // Set while the service is paused or stopped, so that a run still in progress leaves the
        // timer off when it ends.
        bool stopped;
        /// <summary>
        /// One helper instance serves every tick, for settings, logging, queries and the
        /// transaction.
        /// </summary>
        private GlbLibSrv SRVLib = new GlbLibSrv();
        private System.ComponentModel.IContainer components = null;
        public WindowsService()
        {
            InitializeComponent();

            // Set after InitializeComponent, which assigns its own name, so this is the value that
            // holds; the installer registers the service under the same name.
            this.ServiceName = "Bellavex Service REQUESTITEM";
            this.EventLog.Log = "Application";

            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
            CanPauseAndContinue = true;
            CanShutdown = true;
            CanStop = true;

        }

        protected override void OnStart(string[] args)
        {
            // Both calls run before the timer is created, so no tick reaches insertRequest before
            // them.
            SRVLib.ProgramPath = Application.StartupPath + "\\";
            SRVLib.GetSystemIni();
            timer = new System.Timers.Timer(5000d); // 5000 milliseconds = 5 seconds, so the procedure will run every 5 seconds
            timer.AutoReset = true;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();

        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is off for the whole run, so a slow run is never overlapped by the next
            // tick, and the five seconds count from the end of each run.
            timer.Enabled = false;
            insertRequest();
            if (!stopped) timer.Enabled = true;
        }

        private void insertRequest()
        {
            try
            {
                SRVLib.WriteLog("1-iŞLEM bAŞLADI");

                ArrayList cParams = new ArrayList();
                // COMPANYID is the only query parameter, so only the configured company's stock is
                // examined.
                SRVLib.AddParams(cParams, "COMPANYID", SRVLib.Companyid);

                // Keeps stock rows with STATUS 2 and positive QUANTITYMIN and MINORDERQUANTITY
                // where QREM plus open order lines of TRANSTYPE 203 plus unfilled requests is
                // below QUANTITYMIN; TOP 10 caps each run at ten items. Both SIPMIK branches come
                // out as QUANTITYMIN minus that sum, and MINSIPMIK raises it to MINORDERQUANTITY
                // or rounds it up to a multiple: QUANTITYMIN 36, QREM 10, open 4, requested 2 give
                // SIPMIK 20, and with MINORDERQUANTITY 6, CEILING(20/6)*6 = 24. New requests count
                // toward STOCKREQTY, so a covered item is not asked for again.
                using (DataTable dtAutoTalep = SRVLib.GetDataTableParam(@"SELECT TOP 10 *
   , CASE WHEN SIPMIK < MINORDERQUANTITY THEN MINORDERQUANTITY WHEN (QREM = 0) THEN CEILING(SIPMIK / MINORDERQUANTITY) * MINORDERQUANTITY ELSE CEILING(SIPMIK / MINORDERQUANTITY) * MINORDERQUANTITY END MINSIPMIK
FROM (
	SELECT *
		,CASE WHEN QREM < 0 THEN QUANTITYMIN + (ABS(QREM) - OPENORDERQTY - STOCKREQTY) ELSE QUANTITYMIN - (ABS(QREM) + OPENORDERQTY + STOCKREQTY) END SIPMIK
	FROM (
		SELECT S.STOCKID
			,S.STOCKNO
			,S.STOCKNAME
			,S.DEPOTID
			,S.UNITID
            ,S.CURRCODE
			,(S.QREM) QREM
			,(
		    SELECT ISNULL(SUM(ORDERSITEM.QUANTITY) - SUM(ORDERSITEM.DQUANTITY), 0.0)
				FROM ORDERSITEM WITH (NOLOCK)
				INNER JOIN ORDERS ON ORDERS.COMPANYID = ORDERSITEM.COMPANYID
					AND ORDERS.RECEIPTID = ORDERSITEM.RECEIPTID
				WHERE ORDERSITEM.COMPANYID = S.COMPANYID
					AND ORDERSITEM.STOCKID = S.STOCKID
					AND ORDERSITEM.QUANTITY > ORDERSITEM.DQUANTITY
					AND ORDERS.TRANSTYPE = 203
				) OPENORDERQTY
			,(
				SELECT ISNULL(SUM(QUANTITY) - SUM(DQUANTITY), 0.0)
				FROM REQUESTITEM NOLOCK
				WHERE COMPANYID = S.COMPANYID
					AND STOCKID = S.STOCKID
					AND QUANTITY > DQUANTITY
				) STOCKREQTY
			,S.QUANTITYMIN
			,S.MINORDERQUANTITY
		FROM VE_STOCK S WITH (NOLOCK)  
		WHERE S.COMPANYID =@COMPANYID
			AND S.QUANTITYMIN > 0
			AND S.MINORDERQUANTITY > 0
			AND S.STATUS = 2 --AND S.QUANTITYMIN IN(36,6,48)
		) AS TMP
	WHERE (QREM + OPENORDERQTY + STOCKREQTY) < QUANTITYMIN
	) AS TMP1
", cParams))
                {
                    // Nothing is written and no transaction is opened unless SRVLib.KayıtVarmi
                    // accepts the result.
                    if (SRVLib.KayıtVarmi(dtAutoTalep))
                    {
                        // Both queries return no rows, only the tables' columns, so new rows carry
                        // every column; columns not set below keep their default and are still
                        // sent to the insert.
                        DataTable dt = SRVLib.GetDataTable("SELECT * FROM REQUEST WHERE 0=1");
                        DataTable dti = SRVLib.GetDataTable("SELECT * FROM REQUESTITEM WHERE 0=1");

                        // Everything from here to CommitTransaction is one unit; an exception
                        // jumps to the catch block, which rolls it back.
                        SRVLib.BeginTransaction();
                        DataRow row = dt.NewRow();
                        row["COMPANYID"] = SRVLib.Companyid;
                        row["CPERIODID"] = SRVLib.Cperiodid;
                        // The receipt id and number are taken inside the transaction, so no other
                        // writer gets the same ones.
                        row["RECEIPTID"] = SRVLib.GetTableMaxValue_("REQUEST", "RECEIPTID");
                        // The same 322 is passed to GetLastEvrakFisNo_ when RECEIPTNO is taken
                        // below.
                        row["TRANSTYPE"] = 322;
                        // Only the date part is kept, for TRANSDATE, CURRDATE and each item's
                        // REQUIREDDATE.
                        row["TRANSDATE"] = SRVLib.GetDate().Date;
                        row["CURRDATE"] = SRVLib.GetDate().Date;
                        row["CURRCODE"] = SRVLib.SystemDoviz;
                        row["CURREXC"] = 1;
                        row["DESCRIPTION"] = "Servis Tarafından Oto Oluşturulmuştur..";
                        row["STATUS"] = 2;
                        row["RECEIPTNO"] = SRVLib.GetLastEvrakFisNo_(322, 0);
                        row["DOCUMENTNO"] = row["RECEIPTNO"];
                        dt.Rows.Add(row);
                        dt.AcceptChanges();

                        // One item per selected stock row, each tied to the header through
                        // RECEIPTID.
                        for (int i = 0; i < dtAutoTalep.Rows.Count; i++)
                        {
                            DataRow rowi = dti.NewRow();
                            rowi["COMPANYID"] = SRVLib.Companyid;
                            rowi["CPERIODID"] = SRVLib.Cperiodid;
                            rowi["RECEIPTID"] = row["RECEIPTID"];
                            rowi["STOCKID"] = dtAutoTalep.Rows[i]["STOCKID"];
                            // ITEMNO is one-based: three selected rows become items 1, 2 and 3.
                            rowi["ITEMNO"] = i + 1;
                            rowi["UNITID"] = dtAutoTalep.Rows[i]["UNITID"];
                            rowi["REQUIREDDATE"] = SRVLib.GetDate().Date;
                            // The rounded MINSIPMIK is ordered, not the raw shortfall SIPMIK;
                            // DQUANTITY starts at 0, so the whole line counts as outstanding in
                            // later STOCKREQTY sums.
                            rowi["QUANTITY"] = dtAutoTalep.Rows[i]["MINSIPMIK"];
                            rowi["DQUANTITY"] = 0;
                            rowi["STATUS"] = 2;
                            rowi["CURRCODE"] = dtAutoTalep.Rows[i]["CURRCODE"];
                            rowi["CURREXC"] = 1;
                            rowi["ITEMTYPE"] = 0;
                            dti.Rows.Add(rowi);
                            dti.AcceptChanges();
                        }

                        // cParams still holds COMPANYID from the query, so it is cleared before
                        // being refilled with one parameter per column.
                        cParams.Clear();
                        for (int i = 0; i < dt.Columns.Count; i++)
                            SRVLib.AddParams(cParams, dt.Columns[i].ColumnName, dt.Rows[0][dt.Columns[i].ColumnName]);
                        // The header goes in before its items, all in the same transaction.
                        SRVLib.InsertTable("REQUEST", cParams);

                        for (int i = 0; i < dti.Rows.Count; i++)
                        {
                            cParams.Clear();
                            for (int j = 0; j < dti.Columns.Count; j++)
                                SRVLib.AddParams(cParams, dti.Columns[j].ColumnName, dti.Rows[i][dti.Columns[j].ColumnName]);
                            SRVLib.InsertTable("REQUESTITEM", cParams);
                        }
                        // Reached only after the header and every item insert succeed.
                        SRVLib.CommitTransaction();
                    }
                }
            }
            catch (Exception wx)
            {
                // A failure in the query or in any insert is logged with its message and ends the
                // run; the next tick starts over.
                SRVLib.WriteLog("insertRequest :" + wx.Message);
                SRVLib.RollBackTransaction();
            }
            finally
            {
                // Logged on every run, whether it wrote a request, found nothing or failed.
                SRVLib.WriteLog("2-iŞLEM bİTTİ");
            }
        }

        protected override void OnStop()
        {
            // The timer is stopped so that no further ticks start. A run that is already in
            // progress is not waited on, and leaves the timer off when it ends.
            stopped = true;
            timer.Stop();
            timer = null;
        }
        protected override void OnPause()
        {
            // Unlike OnStop, the timer is kept so that OnContinue can start it again.
            stopped = true;
            timer.Stop();
            base.OnPause();
        }
        protected override void OnContinue()
        {
            // Cleared before the restart so that the tick handler switches the timer back on after
            // each later run.
            stopped = false;
            timer.Start();
            base.OnContinue();
        }
        protected override void OnShutdown()
        {
            base.OnShutdown();
        }
        protected override void Dispose(bool disposing)
        {
            // Releases the container created in InitializeComponent, then the base service.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The name set here is replaced in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}

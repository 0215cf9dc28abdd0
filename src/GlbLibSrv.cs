/*
 * Keeps one shared SqlConnection, an optional SqlTransaction and company and period settings, and
 * offers helpers built on them. The helpers load connection settings from SYSTEM.XML or
 * system.ini, build INSERT and UPDATE text from ArrayLists of SqlParameter, allocate ids and
 * document numbers, recompute document header totals from detail rows, and post bank, cash,
 * expense, account and stock movement rows from a source document. Settings must be loaded before
 * Connectdb, because the connection string is built from ServerName, DatabaseName, Sqluser and
 * Sqlpass. Every command passes through CreateCommand, which reconnects when the connection is not
 * open and enlists the current transaction. Query helpers log errors and return null, while
 * RunCommand, InsertTable, UpdateTable and GetTableMaxValue log and throw again. Many methods
 * overwrite the shared dsTemp and dtShift fields, so those hold only the result of the latest
 * call.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;

public class GlbLibSrv
{
	/// <summary>
	/// Single connection used by every command; Connectdb closes it and assigns a new one, and
	/// hasActiveConnection reads its state to decide whether CreateCommand must reconnect.
	/// </summary>
	public SqlConnection dbGlobal = null;
	
	/// <summary>
	/// Currency code treated as the system currency. BaslikHesapla compares it with the header
	/// CURRCODE, and SetServerPeriodID overwrites it from the company's COMPANY row.
	/// </summary>
	public string SystemDoviz = "TL";
	/// <summary>
	/// Reader opened and closed inside getsystemini while it reads system.ini one line at a time.
	/// </summary>
	private StreamReader Rsysini = null;
	/// <summary>
	/// Filled from the VCASHID and VDEPOTID keys by GetSystemIni; an absent or non-numeric key
	/// gives 0.
	/// </summary>
	public int VCashID = 0;
	public int VDepotID = 0;
	public bool Demo = false;

	public string AppName = "LorvilioDcasCe";
	public bool inOtherForm = false;
	/// <summary>
	/// Data source that Connectdb puts into the connection string instead of ServerName while
	/// MirroraGec is true.
	/// </summary>
	public string MirrorServer = "";
	/// <summary>
	/// Seconds to add to the local clock to match the database server clock. SetServerSnFarki
	/// measures it, and GetDateTime and GetDateTimeMs add it to DateTime.Now.
	/// </summary>
	public double ServerSnFarki = 0;
	/// <summary>
	/// Chooses the mirror server in Connectdb. hasActiveConnection clears it for an open connection
	/// and sets it when a closed connection's string does not contain MirrorServer; Connectdb
	/// clears it when the workstation id changes.
	/// </summary>
	public bool MirroraGec = false;
	/// <summary>
	/// Company id placed into almost every query through CompanyWhere, so it must be set before the
	/// first lookup.
	/// </summary>
	public int Companyid = 0;
	/// <summary>
	/// Period id added by CompPeriodWhere and written to every posted movement row; Connectdb fills
	/// it through SetServerPeriodID when it is still 0 after opening.
	/// </summary>
	public int Cperiodid = 0;
	/// <summary>
	/// Document type ids read from SYSTEM.XML keys of the same name by GetSystemIni; each is 0 when
	/// its key is absent.
	/// </summary>
	public int RECEIPTYPETUBORG = 0;
	public int RECEIPTYPEULUDAG = 0;
	public int RECEIPTYPETAHSILAT = 0;
	public int RECEIPTYPEIADE = 0;
	public int RECEIPTYPENESTLE = 0;
	/// <summary>
	/// Last value returned by GetDateTime or GetDateTimeMs. A new reading more than 10 seconds
	/// before or after it triggers a resync with the server clock.
	/// </summary>
	private DateTime LastTime = DateTime.Now;
	/// <summary>
	/// Re-entry guard for WriteLog. WriteLog calls GetDateTime, which can resync through a query
	/// whose errors are themselves passed to WriteLog; while the flag is set, those inner calls
	/// write nothing.
	/// </summary>
	private bool inWriteLog = false;
	/// <summary>
	/// Value sent as Workstation ID in the connection string. Connectdb replaces it with
	/// PworkstationNo when that is not empty.
	/// </summary>
	public string Deviceid = "0";
	public string PworkstationNo = "";
	/// <summary>
	/// Server time from the last successful SetServerSnFarki, and whether that read succeeded with
	/// a year after 2009. GetDateTime runs its hour and day check only while ServerZamanAldi is
	/// true.
	/// </summary>
	public System.DateTime ServerZaman = System.DateTime.Now;
	public bool ServerZamanAldi = false;
	/// <summary>
	/// Prefix for the settings and log files. XmlDegerAl and XmlDegerYaz insert a backslash after
	/// it, but getsystemini and WriteLog append the file name directly, so for those it must
	/// already end with a separator.
	/// </summary>
	public string ProgramPath = "";
	/// <summary>
	/// Transaction state. While m_HasTransaction is true, CreateCommand attaches m_Transaction to
	/// every new command. CommitTransaction and RollBackTransaction clear the flag before finishing
	/// the transaction.
	/// </summary>
	private bool m_HasTransaction = false;
	private SqlTransaction m_Transaction = null;

	/// <summary>
	/// Holds the document source codes that the posting methods compare against VRoot; they are
	/// instance fields, so they are read through this object.
	/// </summary>
	private RootList RL = new RootList();

	/// <summary>
	/// Writers opened and closed on every WriteLog and WriteLogSayac call. They are fields so that
	/// the catch block can close a writer left open by a failed write.
	/// </summary>
	public StreamWriter WriteIniFile;
	public StreamWriter WriteIniSay;
	public string ServerName;
	public string DatabaseName;
	public string Sqluser;
	public string Sqlpass;
	/// <summary>
	/// Message of the last connection error. Connectdb empties it before each attempt and fills it
	/// when a SqlException is caught.
	/// </summary>
	public string ConHata;
	public int PWorkCenterId;
	public int PWorkStationId;
	public int NoShiftId;
	/// <summary>
	/// Active shift rows (STATUS = 2) from PSHIFTTIME. GetVardiyaRef and GetVardiyaDogrumu reload
	/// them, and VardiyaDegisimZamanimi and GetYeniVardiya read the cached copy.
	/// </summary>
	private DataTable dtShift;
	/// <summary>
	/// Default document source set by GetSystemIni: 103 when the VROOT setting is exactly
	/// "Checked", otherwise 101.
	/// </summary>
	public int VRoot;
	/// <summary>
	/// Scratch tables shared between methods. dsTemp is overwritten by document number, period and
	/// posting lookups, so a table taken from it stays current only until the next such call.
	/// </summary>
	public DataTable dsPStC;
	public DataTable dsTemp;


	/// <summary>
	/// Values for one CS row as inserted by AddCS. Each field goes to the column of the same name,
	/// except LastPos, which goes to LASTPOSITION, and BankCheckno, which goes to BANKCHEQUENO;
	/// STATUS is fixed at 2 there.
	/// </summary>
	public class CS
	{
		public int ActId = 0;
		public int CashId = 0;
		public int CSId = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public int DueDay = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public DateTime DueDate;
		public DateTime DueopsDate;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public double Total = 0;
		public string CurrCode;
		public string CurrCodeTrans;
		public string RootReceiptNo;
		public string BankCheckno;
		public string BankName;
		public string CSNo;
		public int LastPos = 0;
		public int Selfendorse = 0;
		public int Revrisk = 0;
		public int Cstype = 0;
	}

	/// <summary>
	/// Values for one CSTRANS row as inserted by AddCSTrans, with LastPos written to LASTPOSITION.
	/// </summary>
	public class CSTrans
	{
		public int ActId = 0;
		public int CashId = 0;
		public int CSId = 0;
		public int ItemNo = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public int LastPos = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public double Total = 0;
		public string CurrCode;
		public string CurrCodeTrans;
		public string RootReceiptNo;
	}

	/// <summary>
	/// Values for one BANKTRANS row. BankaHareketOlustur fills it from a source document and
	/// AddBankTrans inserts it.
	/// </summary>
	public class BankTrans
	{
		public int ActId = 0;
		public int BankId = 0;
		public int ItemNo = 0;
		public int TransType = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double Debit = 0;
		public double Credit = 0;
		public double CurrDebit = 0;
		public double CurrCredit = 0;
		public double CurrPrice = 0;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public string Description;
		public string CurrCode;
		public string CurrCodeTrans;
		public string RootReceiptNo;
	}

	/// <summary>
	/// Values for one CASHTRANS row. KasaHareketOlustur fills it and AddCashTrans inserts it;
	/// BankId is written as 0 unless it is set.
	/// </summary>
	public class CashTrans
	{
		public int ActId = 0;
		public int BankId = 0;
		public int CashId = 0;
		public int ItemNo = 0;
		public int TransType = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double Debit = 0;
		public double Credit = 0;
		public double CurrDebit = 0;
		public double CurrCredit = 0;
		public double CurrPrice = 0;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public string Description;
		public string CurrCode;
		public string CurrCodeTrans;
		public string RootReceiptNo;
	}

	/// <summary>
	/// Values for one EXPREVTRANS row, built by GiderHareketOlustur and inserted by AddExprevTrans.
	/// </summary>
	public class ExprevTrans
	{
		public int ActId = 0;
		public int ExprevId = 0;
		public int CashId = 0;
		public int ItemNo = 0;
		public int TransType = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double Debit = 0;
		public double Credit = 0;
		public double CurrDebit = 0;
		public double CurrCredit = 0;
		public double CurrPrice = 0;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public string Description;
		public string CurrCode;
		public string CurrCodeTrans;
		public string RootReceiptNo;
	}

	public class OrdersTrans
	{
		public int ReceiptId = 0;
		public int ItemNo = 0;
		public int TransItemNo = 0;
		public int Root = 0;
		public int RootId = 0;
		public DateTime TransDate;
		public double Quantity = 0;
		public double Quantity2 = 0;
		public double Quantity3 = 0;
		public string RootReceiptNo;
		public string RootReceiptItemNo;
	}

	/// <summary>
	/// Values for one STOCKTRANS row. StokHareketOlustur reuses a single instance for every lot and
	/// line and resets its quantities and amounts before each insert.
	/// </summary>
	public class StockTrans
	{
		public int StockId = 0;
		public int ActId = 0;
		public int TransType = 0;
		public int ItemNo = 0;
		public int EmployeeId = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public int DepotId = 0;
		public int StockLotsId = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double QEntry = 0;
		public double Debit = 0;
		public double QExit = 0;
		public double Credit = 0;
		public double Price = 0;
		public double Total = 0;
		public double CurrPrice = 0;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public double Vat = 0;
		public double VatTotal = 0;
		public string Description;
		public string CurrCode;
		public string RootReceiptNo;
	}

	public class StockLotTrans
	{
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public int DepotId = 0;
		public int StockLotsId = 0;
		public DateTime TransDate;
		public double Quantity = 0;
		public double Quantity2 = 0;
		public double Quantity3 = 0;
		public string RootReceiptNo;
		public int entryexit = 0;
	}

	/// <summary>
	/// Values for one ACTTRANS row, built by CariHareketOlustur and inserted by AddActTrans.
	/// </summary>
	public class ActTrans
	{
		public int StockId = 0;
		public int ActId = 0;
		public int TransType = 0;
		public int ItemNo = 0;
		public int EmployeeId = 0;
		public int Root = 0;
		public int RootId = 0;
		public int RootReceiptItemNo = 0;
		public int DepotId = 0;
		public DateTime TransDate;
		public DateTime CurrDate;
		public double Debit = 0;
		public double Credit = 0;
		public double CurrDebit = 0;
		public double CurrCredit = 0;
		public double CurrPrice = 0;
		public double CurrTotal = 0;
		public double CurrExc = 0;
		public string Description;
		public string CurrCode;
		public string RootReceiptNo;
	}

	
	/// <summary>
	/// Numeric source codes for document kinds, compared with the VRoot arguments of the posting
	/// methods. In each name the number after the underscore equals the value assigned.
	/// </summary>
	public class RootList
	{
		// satışlar
		public int SatisFatura_101 = 101;
		public int SatisIrsaliye_102 = 102;
		public int SatisSiparis_103 = 103;
		public int SatisIadeFat_104 = 104;
		public int SatisIadeIrs_120 = 120;
        // Alımlar
        public int SatinalmaFatura_201 = 201;
		public int SatinalmaIrs_202 = 202;
		public int SatinalmaSip_203 = 203;
		public int SatinalmaIadeFat_204 = 204;
		// stok
		public int StokKarti_301 = 301;
		public int StokGiris_302 = 302;
		public int StokCikis_303 = 303;
		public int StokTransfer_304 = 304;
		public int StokSayim_325 = 325;
		public int StokTalep_315 = 315;
		// Cari
		public int NakitOdeme_403 = 403;
		public int CariGidenHavale_404 = 404;
		public int NakitTahsilat_406 = 406;
		public int CariGelenHavale_407 = 407;
		public int CariVirman_408 = 408;
		// Banka
		public int BankaGelenHavale_602 = 602;
		public int BankaGidenHavale_603 = 603;
		public int BankaVirman_604 = 604;
		public int KrediKartiTahsilat_605 = 605;
		public int KrediKartiOdeme_606 = 606;
		public int BankaGider_611 = 611;
		public int Bankagelir_613 = 613;
		//Kasa
		public int KasaNakitOdeme_703 = 703;
		public int KasaNakitTahsilat_707 = 707;
        // Gelir Gider Fişleri
        public int GelirFisi_802 = 802;
        public int GiderFisi_803 = 803;
        
		// Müşteri Çek
		public int MusteriCekGiris_503 = 503;
		public int MusteriCekHareket_504 = 504;
		// Firma Çek
		public int FirmaCekGiris_507 = 507;
		public int FirmaCekHareket_508 = 508;
		// Müşteri Senet
		public int MusteriSenetGiris_511 = 511;
		public int MusteriSenetHareket_512 = 512;
		// Firma Senet
		public int FirmaSenetGiris_515 = 515;
        public int KasaOdemeBanka_704 = 704;
        public int FirmaSenetHareket_516 = 516;
	}

	/// <summary>
	/// Layout of the Win32 SYSTEMTIME structure: eight 16-bit fields in this order. The order must
	/// not change if the structure is passed to native code.
	/// </summary>
	public struct SYSTEMTIME
	{
		public short wYear;
		public short wMonth;
		public short wDayOfWeek;
		public short wDay;
		public short wHour;
		public short wMinute;
		public short wSecond;
		public short wMilliseconds;
	}
	public int Vardiya1AraId { get; set; }
	public int Vardiya2AraId { get; set; }
	public int Vardiya3AraId { get; set; }
	public int Vardiya4AraId { get; set; }
	public int Vardiya5AraId { get; set; }

    /// <summary>
    /// Settings: ApiKey, xlspath (key PATH) and tema (key TEMA) are loaded by GetSystemIni.
    /// WebSaticiId is parsed with StrToInt as the employee id of account movements.
    /// </summary>
    public string ApiKey;
    public string tema;
    public string xlspath;
    public string WeBEvrakTuru;
    public string WeBEvrakTuruHavale;
    public string WeBEvrakTuruKK;
    public string WebSaticiId;
    public string cbindgb;
    public string cbindgb1;
    public string cbindgb2;
    public string cbindgb3;
    public string cbindgb4;
    public string cbindgb5;
    public string anakategori;
    public string Kategori;
    public string AltKategori;
    public string Marka;
    public string fiyat_kdvsiz;
    public string fiyat1_kdvsiz;
    public string fiyat2_kdvsiz;
    public string fiyat3_kdvsiz;
    public string fiyat4_kdvsiz;
    public string fiyat5_kdvsiz;
    public string fiyat_kdvsizsifir;
    public string fiyat_kdvsiz1sifir;
    public string fiyat_kdvsiz2sifir;
    public string fiyat_kdvsiz3sifir;
    public string fiyat_kdvsiz4sifir;
    public string fiyat_kdvsiz5sifir;
    public string WebLink;
    public string WebPassWord;

    /// <summary>
    /// Shifts each character code by 128: up when Islem is "E", down for any other value. A text
    /// shifted up and then down comes back unchanged; for example 'A' (65) becomes character 193
    /// and then 65 again. An empty input returns an empty string.
    /// </summary>
    public string GetSifre(string PassWord, string Islem)
	{
		if(PassWord == "") return "";
		string Sifre = "";

		for(int i = 0; i <= PassWord.Length - 1; i++)
		{
			if(Islem == "E") Sifre = Sifre + ((char)(PassWord[i] + 128)).ToString();
			    else Sifre = Sifre + ((char)(PassWord[i] - 128)).ToString();
		}
		return Sifre;
	} 

	/// <summary>
	/// Reads a public property by name through reflection. It returns null when src is null, when
	/// no such property exists, or when the getter throws, because every exception is caught.
	/// </summary>
	public object GetPropertyValue(object src, string propName)
	{
		try
		{
			return src.GetType().GetProperty(propName).GetValue(src, null);
		}
		catch
		{
			return null;
		}
	}


	/// <summary>
	/// Company and period filter with no trailing AND. For example, Companyid 5 and Cperiodid 7
	/// give " COMPANYID = 5 AND CPERIODID = 7".
	/// </summary>
	public string CompPeriodWhere()
	{
		return CompanyWhere() + " AND CPERIODID = " + Cperiodid;
	}

	/// <summary>
	/// Row check used before reading Rows[0]. It treats the null returned by a failed query the
	/// same as an empty result.
	/// </summary>
	public bool KayıtVarmi(DataTable VData)
	{
		if(VData == null) return false;
		return VData.Rows.Count > 0;
	}

	/// <summary>
	/// Runs a parameterized SELECT and returns its first result table. CreateCommand reconnects
	/// first if needed; if the connection is still closed afterwards, the fill is skipped and null
	/// is returned. Every error is logged with the SQL text and also becomes null, so callers must
	/// check the result before reading Rows.
	/// </summary>
	public DataTable GetDataTableForParams(string sqlCommand, ArrayList SqlParams)
	{

		// set up our objects
		using(DataSet objDataSet = new DataSet())
		using(SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter())
		using(SqlCommand objSqlCommand = CreateCommand(sqlCommand, SqlParams))
		{
			try
			{
				objSqlDataAdapter.SelectCommand = objSqlCommand;
				if(dbGlobal.State != ConnectionState.Closed)
				{
					objSqlDataAdapter.Fill(objDataSet);
					return objDataSet.Tables[0];
				}
				return null;
				
			}
			catch(SqlException dbError)
			{
				WriteLog("DataTable getirmede hata Sql : " + sqlCommand + " = " + dbError.Message);
				return null;
			}
			catch(InvalidOperationException ie)
			{
				WriteLog("Dataset getirmede hata IOE : " + sqlCommand + " = " + ie.Message);
				return null;

			}
			catch(Exception ex)
			{
				WriteLog("Dataset getirmede hata : " + sqlCommand + " = " + ex.Message);
				return null;
			}
		}
	}

	/// <summary>
	/// Takes the next document number for a document type and stores it back. The number comes from
	/// DOCUMENTTYPE.RECEIPTNO, or from the period parameter RECEIPTNO_&lt;Root&gt; in UPSYSPARAM
	/// when that is empty. Its digits are incremented at their original width and written back to
	/// the same source. Example: "A0099" splits into "A" and "0099"; 99 + 1 = 100, padded to
	/// "0100", gives "A0100".
	/// </summary>
	public string GetLastEvrakFisNo_(int Root, int VReceiptType) 
	{ 
		string VReceiptNo=""; 
		string cValue="",LeftPart="",RigthPart=""; 
		bool inPeriodTable = false; 
		dsTemp = GetDataTable("SELECT RECEIPTNO, ROOT FROM DOCUMENTTYPE WHERE "+CompanyWhere()+" AND DOCUMENTTYPEID = "+VReceiptType+""); 
		if(dsTemp != null) if(dsTemp.Rows.Count > 0) VReceiptNo = dsTemp.Rows[0]["RECEIPTNO"].ToString(); 
		// Falls back to the period-level counter; inPeriodTable records which source supplied the
		// number, so the update below writes to the same place.
		if(VReceiptNo == "")
		{  
			dsTemp = GetDataTable("SELECT PARAMVALUE FROM UPSYSPARAM WHERE "+CompPeriodWhere()+" AND PARAMNAME = 'RECEIPTNO_"+Root+"'");  
			if(dsTemp.Rows.Count>0) 
			{   
				VReceiptNo = dsTemp.Rows[0]["PARAMVALUE"].ToString();   
				inPeriodTable = true;  
			} 
		} 
		// Splits by character class, not by position: every digit goes to RigthPart and every
		// other character to LeftPart, in order. So "AB12C3" becomes "ABC" and "123", and the next
		// number is "ABC124".
		for(int i=0; i<VReceiptNo.Length; i++)
		{  
			cValue = VReceiptNo.Substring(i,1);  
			if(cValue == "0" || cValue == "1" || cValue == "2" || cValue == "3" || cValue == "4"
				|| cValue == "5" || cValue == "6" || cValue == "7" || cValue == "8" || cValue == "9")
			{   
				RigthPart = RigthPart+cValue;  
			}  
			else
			{   
				LeftPart = LeftPart+cValue;  
			} 
		} 
		VReceiptNo = RigthPart;
		VReceiptNo = (StrToInt(VReceiptNo) + 1).ToString();  
		// Keeps leading zeros: "009" + 1 = 10 is padded back to "010". When the count outgrows the
		// width, as 999 becomes 1000, the number simply gets longer. With no digits at all the
		// result is LeftPart + "1".
		while(VReceiptNo.Length < RigthPart.Length) { VReceiptNo = "0" + VReceiptNo; }  
		VReceiptNo = LeftPart + VReceiptNo; 
		
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "RECEIPTNO", VReceiptNo);
		// Writes the new number back to the source it came from. When both sources were empty, the
		// result is "1" and it is written to DOCUMENTTYPE.
		if(!inPeriodTable)   
			RunCommand("UPDATE DOCUMENTTYPE SET RECEIPTNO = @RECEIPTNO WHERE "+CompanyWhere()+" AND DOCUMENTTYPEID = "+VReceiptType+"", SQLParams); 
		else
			RunCommand("UPDATE UPSYSPARAM SET PARAMVALUE = @RECEIPTNO WHERE "+CompPeriodWhere()+" AND PARAMNAME = 'RECEIPTNO_"+Root+"'", SQLParams); 
		return VReceiptNo;
	}

	/// <summary>
	/// True only when the value's text is exactly "True", which is how a boolean cell prints.
	/// DBNull, "1", other text, and null (whose ToString throws, and the exception is caught) all
	/// give false.
	/// </summary>
	public	bool FieldToBoolean(object dt) 
	{
		try 
		{
			if(dt.ToString() == "") return false;
			return dt.ToString() == "True";
		} 
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Recomputes a document header (drBaslik) from its detail rows, writing into both. It works
	/// out the product sum, line and header discounts, each line's net amount, special tax
	/// (TAXPRIVATE) and VAT, VAT per rate, and the grand total. Line values are then moved in 0.01
	/// steps so that line sums agree with header sums. At most four nonzero VAT rates are tracked;
	/// lines with a fifth rate are left out of the per-rate totals. Rounding uses MyRound, and the
	/// final total uses CutRound to two places.
	/// </summary>
	public void BaslikHesapla(ref DataRow drBaslik, ref DataTable dtFisDetay)
	{
		// Parallel arrays indexed by the rate's slot in KdvOranlari: base from net price ×
		// quantity (KdvMatrah), base from rounded NETTOTAL (NetMatrah), VAT computed on the base
		// (HesaplananKdv), and the sum of rounded line VAT (SatirKdvToplam). A slot whose rate is
		// 0 counts as free.
		double[] KdvMatrah = new double[4];
		double[] NetMatrah = new double[4];
		double[] KdvOranlari = new double[4];
		double[] HesaplananKdv = new double[4];
		double[] SatirKdvToplam = new double[4];
		
		try
		{
			double KdvToplam = 0; double UrunToplam = 0; double ToplamIskonto = 0; double SatirIskonto = 0;
			double DetayIskontoToplam = 0; double SatirKdv = 0; double SatirIskontolari = 0; double Tutar = 0;
			double OtvToplam = 0; double SatirOtv = 0; double DovizliSatirToplam = 0; double NetToplam = 0;
			double DovizliGenelToplam = 0; double Kalan = 0; double SatirNet = 0; double KdvDahilToplam = 0;
			double IskontoToplam = 0; double Iskonto2Orani = 0; double Fark = 0;
			DataRow drDetay;
			for(int Idx = 0; Idx < 4; Idx++)
			{
				KdvOranlari[Idx] = 0;
				KdvMatrah[Idx] = 0;
				NetMatrah[Idx] = 0;
				HesaplananKdv[Idx] = 0;
				SatirKdvToplam[Idx] = 0;
			}
			// When the header currency is the system currency, line CURRTOTAL values are rounded
			// and summed in the second pass, and that sum later replaces the foreign total.
			bool SistemDovizi = SystemDoviz == drBaslik["CURRCODE"].ToString();

			// Satır toplamları ve kullanılan KDV oranları
			for(int Idx = 0; Idx < dtFisDetay.Rows.Count; Idx++)
			{
				drDetay = dtFisDetay.Rows[Idx];
				bool OranVar = false;
				Tutar = StrToFloat(drDetay["TOTAL"].ToString());
				UrunToplam += Tutar;
				double[] SatirIskontoOranlari = new double[] { FieldToFloat(drDetay["DISCOUNT1"]), FieldToFloat(drDetay["DISCOUNT2"]), FieldToFloat(drDetay["DISCOUNT3"]),
					FieldToFloat(drDetay["DISCOUNT4"]), FieldToFloat(drDetay["DISCOUNT5"]), FieldToFloat(drDetay["DISCOUNT6"]) };
				// Line discounts compound across up to six percentages. For example, TOTAL 100
				// with DISCOUNT1 10 and DISCOUNT2 5 gives 10 + 90 × 5% = 14.5.
				SatirIskontolari = IskontoBul(Tutar, SatirIskontoOranlari);
				ToplamIskonto += SatirIskontolari;
				for(int Oran = 0; Oran < 4; Oran++)
				{
					if(KdvOranlari[Oran] == FieldToFloat(drDetay["VAT"]))
					{
						OranVar = true;
						break;
					}
				}
				if(!OranVar)
				{
					for(int Oran = 0; Oran < 4; Oran++)
					{
						if(KdvOranlari[Oran] == 0)
						{
							KdvOranlari[Oran] = FieldToFloat(drDetay["VAT"]);
							break;
						}
					}
				}
			}
			drBaslik["PRODUCTSUM"] = UrunToplam;

			// Başlık iskontoları
			ToplamIskonto = MyRound(ToplamIskonto);
			// From here SatirIskontolari holds only the rounded line-discount total; the second
			// pass uses it as the base for spreading DISCOUNTTOTAL1.
			SatirIskontolari = ToplamIskonto;
			Kalan = UrunToplam - ToplamIskonto - FieldToFloat(drBaslik["DISCOUNTTOTAL1"]);
			ToplamIskonto = MyRound(ToplamIskonto + FieldToFloat(drBaslik["DISCOUNTTOTAL1"]));
			Tutar = MyRound(Kalan * FieldToFloat(drBaslik["DISCOUNT1"]) / 100);
			Kalan = Kalan - Tutar;
			ToplamIskonto = ToplamIskonto + Tutar;
			Tutar = MyRound(Kalan * FieldToFloat(drBaslik["DISCOUNT2"]) / 100);
			Kalan = Kalan - Tutar - FieldToFloat(drBaslik["DISCOUNTTOTAL2"]);
			ToplamIskonto = ToplamIskonto + Tutar + FieldToFloat(drBaslik["DISCOUNTTOTAL2"]);
			// Provisional header discount; after the second pass it is replaced by the sum of the
			// per-line discounts.
			drBaslik["DISCOUNTSUM"] = MyRound(ToplamIskonto);

			// Satır bazında net tutar, ÖTV ve KDV hesabı
			KdvDahilToplam = 0;
			IskontoToplam = 0;
			// Second pass: spreads the header discounts over the lines in the same order as above,
			// and derives each line's net price, special tax, VAT and discount total. It also
			// accumulates the per-rate bases and the foreign-currency total.
			for(int Idx = 0; Idx < dtFisDetay.Rows.Count; Idx++)
			{
				drDetay = dtFisDetay.Rows[Idx];
				Tutar = FieldToFloat(drDetay["TOTAL"]);
				double[] SatirIskontoOranlari = new double[] { FieldToFloat(drDetay["DISCOUNT1"]), FieldToFloat(drDetay["DISCOUNT2"]), FieldToFloat(drDetay["DISCOUNT3"]),
					FieldToFloat(drDetay["DISCOUNT4"]), FieldToFloat(drDetay["DISCOUNT5"]), FieldToFloat(drDetay["DISCOUNT6"]) };
				SatirIskonto = IskontoBul(Tutar, SatirIskontoOranlari);
				Tutar = Tutar - SatirIskonto;
				drDetay["NETTOTAL"] = Tutar;
				// DISCOUNTTOTAL1 is shared in proportion to the line's net after its own
				// discounts, measured against products minus line discounts. With a net of 450 out
				// of 900 and DISCOUNTTOTAL1 50, the line takes 25. With one line, the else branch
				// still spreads it unless the line discounts used up the whole product sum, which
				// would make the divisor 0.
				if(FieldToFloat(drBaslik["PRODUCTSUM"]) - ToplamIskonto > 0)
					SatirIskonto += Tutar * FieldToFloat(drBaslik["DISCOUNTTOTAL1"]) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - SatirIskontolari);
				else if(dtFisDetay.Rows.Count == 1 && !FloatsEqual(FieldToFloat(drBaslik["PRODUCTSUM"]), SatirIskontolari))
					SatirIskonto += Tutar * FieldToFloat(drBaslik["DISCOUNTTOTAL1"]) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - SatirIskontolari);
				Tutar = FieldToFloat(drDetay["TOTAL"]) - SatirIskonto;
				SatirIskonto += Tutar * FieldToFloat(drBaslik["DISCOUNT1"]) / 100;
				Tutar = FieldToFloat(drDetay["TOTAL"]) - SatirIskonto;
				SatirIskonto += Tutar * FieldToFloat(drBaslik["DISCOUNT2"]) / 100;
				Tutar = FieldToFloat(drDetay["TOTAL"]) - SatirIskonto;
				Iskonto2Orani = 0;
				// DISCOUNTTOTAL2 becomes a ratio of the amount that remained before it was taken;
				// in the example above, 15 / 765. When nothing remains after all discounts, the
				// ratio is 1 and the line's whole remainder is discounted.
				if(FieldToFloat(drBaslik["PRODUCTSUM"]) - ToplamIskonto > 0)
					Iskonto2Orani = FieldToFloat(drBaslik["DISCOUNTTOTAL2"]) / (FieldToFloat(drBaslik["PRODUCTSUM"]) - (ToplamIskonto - FieldToFloat(drBaslik["DISCOUNTTOTAL2"])));
				else if(FieldToFloat(drBaslik["PRODUCTSUM"]) - ToplamIskonto <= 0)
					Iskonto2Orani = 1;
				if(Iskonto2Orani > 0)
					SatirIskonto += Tutar * Iskonto2Orani;
				SatirNet = FieldToFloat(drDetay["TOTAL"]) - SatirIskonto;
				// With a positive quantity, the net unit price is derived first and NETTOTAL is
				// rebuilt as rounded price × quantity. For VAT-inclusive lines (VATINOUT),
				// NetBulValue removes the VAT: 118 at 18% gives 100.
				if(FieldToFloat(drDetay["QUANTITY"]) > 0)
				{
					if(FieldToBoolean(drDetay["VATINOUT"]))
						drDetay["NETPRICE"] = NetBulValue(SatirNet / FieldToFloat(drDetay["QUANTITY"]), FieldToFloat(drDetay["VAT"]));
					else
						drDetay["NETPRICE"] = Bolme(SatirNet, FieldToFloat(drDetay["QUANTITY"]));
					drDetay["NETTOTAL"] = MyRound(FieldToFloat(drDetay["NETPRICE"]) * FieldToFloat(drDetay["QUANTITY"]));
					// Special tax is a percentage of NETTOTAL, and VAT is charged on NETTOTAL plus
					// that tax. OranBul returns 0 for a non-positive amount or rate.
					SatirOtv = MyRound(OranBul(drDetay["NETTOTAL"], FieldToFloat(drDetay["TAXPRIVATE"])));
					// Small lines get no VAT: the product of the base and the rate must reach 0.5.
					// For example, a base of 0.02 at rate 18 gives 0.36, so the VAT stays 0.
					if((FieldToFloat(drDetay["NETPRICE"]) * FieldToFloat(drDetay["QUANTITY"]) + SatirOtv) * FieldToFloat(drDetay["VAT"]) < 0.5)
						SatirKdv = 0;
					else
						SatirKdv = MyRound((FieldToFloat(drDetay["NETTOTAL"]) + SatirOtv) * FieldToFloat(drDetay["VAT"]) / 100);
				}
				else
				{
					// With zero or negative quantity, NETTOTAL comes straight from the line
					// amount, and the small-amount test above does not apply.
					if(FieldToBoolean(drDetay["VATINOUT"]))
						drDetay["NETTOTAL"] = NetBulValue(SatirNet, FieldToFloat(drDetay["VAT"]));
					else
						drDetay["NETTOTAL"] = SatirNet;
					SatirOtv = MyRound(OranBul(drDetay["NETTOTAL"], FieldToFloat(drDetay["TAXPRIVATE"])));
					SatirKdv = MyRound((FieldToFloat(drDetay["NETTOTAL"]) + SatirOtv) * FieldToFloat(drDetay["VAT"]) / 100);
				}
				drDetay["TAXPRIVATETOTAL"] = SatirOtv;
				drDetay["VATTOTAL"] = MyRound(SatirKdv);
				drDetay["DISCOUNTTOTAL"] = MyRound(SatirIskonto);
				DetayIskontoToplam += FieldToFloat(drDetay["DISCOUNTTOTAL"]);
				// The foreign-currency discount is filled only when the line rate is positive;
				// otherwise the column keeps its earlier value.
				if(FieldToFloat(drDetay["CURREXC"]) > 0)
					drDetay["DISCOUNTCURRTOTAL"] = FieldToFloat(drDetay["DISCOUNTTOTAL"]) / FieldToFloat(drDetay["CURREXC"]);
				IskontoToplam += SatirIskonto;
				// A line due date that reads as 01.01.1900, which also covers DBNull and
				// unparsable values, takes the header due date.
				if(FieldToDateTime(drDetay["DUEDATE"]) == TarihBos())
					drDetay["DUEDATE"] = FieldToDateTime(drBaslik["DUEDATE"]);
				if(SistemDovizi)
				{
					drDetay["CURRTOTAL"] = MyRound(FieldToFloat(drDetay["CURRTOTAL"]));
					DovizliSatirToplam += FieldToFloat(drDetay["CURRTOTAL"]);
				}
				// VAT of VAT-inclusive lines is already inside PRODUCTSUM, so it is collected here
				// and subtracted from the totals later.
				if(FieldToBoolean(drDetay["VATINOUT"]))
					KdvDahilToplam += SatirKdv;
				OtvToplam += SatirOtv;
				// Adds the line to its rate's bases and rounded VAT sum. Lines with VAT 0 match
				// every free slot, but those slots contribute no VAT and are skipped by the later
				// correction loops.
				for(int Oran = 0; Oran < 4; Oran++)
				{
					if(KdvOranlari[Oran] == FieldToFloat(drDetay["VAT"]))
					{
						if(FieldToFloat(drDetay["QUANTITY"]) > 0)
							KdvMatrah[Oran] = KdvMatrah[Oran] + FieldToFloat(drDetay["NETPRICE"]) * FieldToFloat(drDetay["QUANTITY"]) + SatirOtv;
						else
							KdvMatrah[Oran] = KdvMatrah[Oran] + FieldToFloat(drDetay["NETTOTAL"]) + SatirOtv;
						NetMatrah[Oran] = NetMatrah[Oran] + FieldToFloat(drDetay["NETTOTAL"]) + SatirOtv;
						SatirKdvToplam[Oran] = MyRound(SatirKdvToplam[Oran] + FieldToFloat(drDetay["VATTOTAL"]));
					}
				}
				// Quantity column chosen by QTYSELECT: "2" reads QUANTITY2, and an empty value
				// reads QUANTITY.
				string MiktarAlani = "QUANTITY" + drDetay["QTYSELECT"].ToString();
				// Without a PRICE column the foreign total takes TOTAL; with it, a positive
				// quantity times PRICE.
				if(dtFisDetay.Columns.IndexOf("PRICE") == -1)
					DovizliGenelToplam += FieldToFloat(drDetay["TOTAL"]);
				else if(FieldToFloat(drDetay[MiktarAlani]) > 0)
					DovizliGenelToplam += FieldToFloat(drDetay[MiktarAlani]) * FieldToFloat(drDetay["PRICE"]);
				else
					DovizliGenelToplam += FieldToFloat(drDetay["TOTAL"]);
			}
			// Replaces the provisional figure with the rounded sum of the unrounded per-line
			// discounts.
			drBaslik["DISCOUNTSUM"] = MyRound(IskontoToplam);

			// Yuvarlama farkı iskonto satırına yansıtılıyor
			if(DetayIskontoToplam != FieldToFloat(drBaslik["DISCOUNTSUM"]))
			{
				int Satir = 0;
				while(Satir < dtFisDetay.Rows.Count && DetayIskontoToplam != FieldToFloat(drBaslik["DISCOUNTSUM"]))
				{
					drDetay = dtFisDetay.Rows[Satir];
					Satir++;
					if(FieldToFloat(drDetay["DISCOUNTTOTAL"]) > 0)
					{
						drDetay["DISCOUNTTOTAL"] = FieldToFloat(drDetay["DISCOUNTTOTAL"]) + (FieldToFloat(drBaslik["DISCOUNTSUM"]) - DetayIskontoToplam);
						DetayIskontoToplam = FieldToFloat(drBaslik["DISCOUNTSUM"]);
					}
				}
			}
			drBaslik["PRODUCTSUM"] = UrunToplam;

			// Oran bazında KDV hesabı
			KdvToplam = 0;
			// VAT per rate is computed once on the rate's base and rounded. This header figure can
			// differ by cents from the sum of the rounded line VATs, and the loops below close
			// that gap.
			for(int Oran = 0; Oran < 4; Oran++)
			{
				KdvToplam += MyRound(KdvMatrah[Oran] * KdvOranlari[Oran] / 100);
				HesaplananKdv[Oran] = MyRound(KdvMatrah[Oran] * KdvOranlari[Oran] / 100);
			}

			// Satır KDV'lerinin oran bazındaki KDV'ye eşitlenmesi
			for(int Tur = 1; Tur < 3; Tur++)
			{
				for(int Oran = 0; Oran < 4; Oran++)
				{
					if(KdvOranlari[Oran] == 0) continue;
					int Satir = 0;
					while(Satir < dtFisDetay.Rows.Count)
					{
						drDetay = dtFisDetay.Rows[Satir];
						if((FieldToFloat(drDetay["VATTOTAL"]) <= 0 && Tur == 1 && !FieldToBoolean(drDetay["VATINOUT"]))
							|| MyRound(HesaplananKdv[Oran]) == MyRound(SatirKdvToplam[Oran]))
						{
							Satir++;
						}
						else
						{
							if(KdvOranlari[Oran] == FieldToFloat(drDetay["VAT"]) && HesaplananKdv[Oran] != 0)
							{
								if(SatirKdvToplam[Oran] > HesaplananKdv[Oran])
								{
									drDetay["VATTOTAL"] = FieldToFloat(drDetay["VATTOTAL"]) - 0.01;
									SatirKdvToplam[Oran] = SatirKdvToplam[Oran] - 0.01;
									if(FieldToBoolean(drDetay["VATINOUT"])) KdvDahilToplam -= 0.01;
								}
								else
								{
									drDetay["VATTOTAL"] = FieldToFloat(drDetay["VATTOTAL"]) + 0.01;
									SatirKdvToplam[Oran] = SatirKdvToplam[Oran] + 0.01;
									if(FieldToBoolean(drDetay["VATINOUT"])) KdvDahilToplam += 0.01;
								}
							}
							if(MyRound(HesaplananKdv[Oran]) == MyRound(SatirKdvToplam[Oran]))
								break;
						}
						Satir++;
					}
				}
			}

			// Net tutarların matrahla eşitlenmesi
			for(int Oran = 0; Oran < 4; Oran++)
			{
				if(KdvOranlari[Oran] == 0) continue;
				for(int Satir = dtFisDetay.Rows.Count - 1; Satir > -1; Satir--)
				{
					drDetay = dtFisDetay.Rows[Satir];
					if(MyRound(NetMatrah[Oran]) != MyRound(KdvMatrah[Oran]) && KdvOranlari[Oran] == FieldToFloat(drDetay["VAT"]) && HesaplananKdv[Oran] != 0)
					{
						if(NetMatrah[Oran] > KdvMatrah[Oran])
						{
							drDetay["NETTOTAL"] = FieldToFloat(drDetay["NETTOTAL"]) - 0.01;
							NetMatrah[Oran] = NetMatrah[Oran] - 0.01;
						}
						else
						{
							drDetay["NETTOTAL"] = FieldToFloat(drDetay["NETTOTAL"]) + 0.01;
							NetMatrah[Oran] = NetMatrah[Oran] + 0.01;
						}
					}
				}
			}
			drBaslik["VATSUM"] = KdvToplam;
			// Amount after all discounts; the line nets are compared with it below.
			drBaslik["BREAKTOTAL"] = FieldToFloat(drBaslik["PRODUCTSUM"]) - FieldToFloat(drBaslik["DISCOUNTSUM"]);

			// Sums the line nets and adds VAT back for inclusive lines, so the sum compares with
			// BREAKTOTAL, which was taken from VAT-inclusive amounts.
			for(int Idx = 0; Idx < dtFisDetay.Rows.Count; Idx++)
			{
				drDetay = dtFisDetay.Rows[Idx];
				if(FieldToBoolean(drDetay["VATINOUT"]))
					NetToplam = NetToplam + FieldToFloat(drDetay["NETTOTAL"]) + FieldToFloat(drDetay["VATTOTAL"]);
				else
					NetToplam += FieldToFloat(drDetay["NETTOTAL"]);
			}
			// Moves one cent onto each line with a positive NETTOTAL, from the first line on,
			// until the sum matches BREAKTOTAL within FloatsEqual's tolerance. Every line is
			// visited at most once, so a gap larger than one cent per line is only partly closed.
			int SiraNo = 0;
			while(!FloatsEqual(NetToplam, FieldToFloat(drBaslik["BREAKTOTAL"])) && SiraNo < dtFisDetay.Rows.Count)
			{
				drDetay = dtFisDetay.Rows[SiraNo];
				SiraNo++;
				if(FieldToFloat(drDetay["NETTOTAL"]) > 0)
				{
					if(NetToplam > FieldToFloat(drBaslik["BREAKTOTAL"])) Fark = -0.01;
					else Fark = 0.01;
					NetToplam += Fark;
					drDetay["NETTOTAL"] = FieldToFloat(drDetay["NETTOTAL"]) + Fark;
				}
			}
			drBaslik["TAXPRIVATESUM"] = OtvToplam;
			// Withheld part of the VAT, VAT × TAKEUPMULT / TAKEUPDIV; VAT 180 with 5/10 gives 90.
			// It is 0 unless both the VAT and TAKEUPDIV are positive.
			if(KdvToplam > 0 && FieldToFloat(drBaslik["TAKEUPDIV"]) > 0)
				drBaslik["TAKEUPTAXSUM"] = MyRound(KdvToplam * (FieldToFloat(drBaslik["TAKEUPMULT"]) / FieldToFloat(drBaslik["TAKEUPDIV"])));
			else
				drBaslik["TAKEUPTAXSUM"] = 0d;
			// Computed on the product sum before any discount: 1000 at rate 20 gives 200.
			if(FieldToFloat(drBaslik["STOPAJRATE"]) > 0)
				drBaslik["STOPAJ"] = MyRound(UrunToplam * FieldToFloat(drBaslik["STOPAJRATE"]) / 100);
			else
				drBaslik["STOPAJ"] = 0;
			// Total = products − discounts − VAT already inside inclusive lines + VAT + special
			// tax − (withheld VAT + STOPAJ) + ROTATETOTAL. In the example above, with VAT 135 and
			// nothing else: 1000 − 250 + 135 = 885.
			drBaslik["TOTAL"] = FieldToFloat(drBaslik["PRODUCTSUM"]) - FieldToFloat(drBaslik["DISCOUNTSUM"]) - KdvDahilToplam + FieldToFloat(drBaslik["VATSUM"]) + FieldToFloat(drBaslik["TAXPRIVATESUM"]) - (FieldToFloat(drBaslik["TAKEUPTAXSUM"]) + FieldToFloat(drBaslik["STOPAJ"])) + FieldToFloat(drBaslik["ROTATETOTAL"]);
			// Dövizli Hesaplama
			if(SistemDovizi) 
				DovizliGenelToplam = DovizliSatirToplam * FieldToFloat(drBaslik["CURREXC"]);   
			DovizliGenelToplam = DovizliGenelToplam - FieldToFloat(drBaslik["DISCOUNTSUM"]) - KdvDahilToplam + FieldToFloat(drBaslik["VATSUM"]) + FieldToFloat(drBaslik["TAXPRIVATESUM"]) - (FieldToFloat(drBaslik["TAKEUPTAXSUM"]) + FieldToFloat(drBaslik["STOPAJ"]));
			drBaslik["TOTAL"] = CutRound(FieldToFloat(drBaslik["TOTAL"]),2);
			// In the system currency CURRTOTAL equals TOTAL. Otherwise it is the foreign total cut
			// to two places divided by the header rate, and it is left unchanged when that rate is
			// not positive.
			if (drBaslik["CURRCODE"].ToString() == SystemDoviz ) 
				drBaslik["CURRTOTAL"] = FieldToFloat(drBaslik["TOTAL"]); 
			else
			{
				if(FieldToFloat(drBaslik["CURREXC"]) > 0) 
					drBaslik["CURRTOTAL"] = CutRound(DovizliGenelToplam,2) / FieldToFloat(drBaslik["CURREXC"]);
			}
		}
		finally
		{
		}
	}

	/// <summary>
	/// Fractional part by truncation toward zero: 2.75 gives 0.75 and −2.75 gives −0.75.
	/// </summary>
	public double Frac(double value)
	{
		return value - (long) value;
	}

	public double Bolme(double pay, double payda)
	{
		//  Önceden Kayan Nokta Hatalarını Kontrol eder    
		if(pay == 0 || payda == 0)
			return 0;
		return pay / payda;
	}

	public double Power(double value1, double value2)
	{
		return Math.Pow(value1, value2);
	}

	/// <summary>
	/// Math.Round without a rounding mode sends halves to the even neighbour, so 0.25 to one digit
	/// gives 0.2. CutRound depends on this.
	/// </summary>
	public double RoundTo(double value, int digit)
	{
		return Math.Round(value, digit);
	}
       
    /// <summary>
    /// Default rounding to two places, with halves going up.
    /// </summary>
    internal double MyRound(double Total)
    {
        return MyRound(Total, "-1");
    }

    /// <summary>
    /// Only the "-1" mode rounds. The value is scaled by 100, and a fractional part of 0.49999 or
    /// more goes up, so a product such as 1234.4999999 from binary floating point still rounds up:
    /// 12.345 becomes 12.35 and 12.344 becomes 12.34. In any other mode the value comes back
    /// unchanged.
    /// </summary>
    internal double MyRound(double Total, string YuvarlaSekli)
    {
        double dMyround = Total;
        string sTutar;
        double Sonuc;

        try
        {
            // Parses the value's own text in the current culture; if that throws, the text becomes
            // "0".
            dMyround = Convert.ToDouble(dMyround.ToString());
            sTutar = dMyround.ToString();
        }
        catch
        {
            sTutar = "0";
        }

        if (YuvarlaSekli == "-1")
        {
            dMyround = dMyround * 100;
            if (Frac(dMyround) >= 0.49999)
                dMyround = dMyround - Frac(dMyround) + 1;
            else
                dMyround = Convert.ToInt64(dMyround);

            Sonuc = dMyround / 100;
            dMyround = Sonuc;
            sTutar = dMyround.ToString();
            YuvarlaSekli = "2";
        }
        if (YuvarlaSekli == "")
            YuvarlaSekli = "2";
        if (sTutar.IndexOf(DecimalSeperator()) > -1)
            Sonuc = dMyround;
        else
        {
            if (sTutar.IndexOf(DecimalSeperator()) > -1)
                sTutar = sTutar.Substring(sTutar.IndexOf(DecimalSeperator()) - 1, 1) + sTutar.Substring(StrToInt(YuvarlaSekli) + 1, sTutar.IndexOf(DecimalSeperator()));
            Sonuc = Convert.ToDouble(sTutar);
        }
        return Sonuc;
    }

    /// <summary>
    /// Sets the period to a COMPANY row whose PARENTID is the company, and the system currency to
    /// the company's own CURRCODE. Either value stays as it was when its query returns no row or
    /// fails.
    /// </summary>
    public void SetServerPeriodID()
	{ 
		dsTemp = GetDataTable("SELECT COMPANYID FROM COMPANY WHERE PARENTID = " + Companyid);
		if(KayıtVarmi(dsTemp)) Cperiodid = FieldToInt(dsTemp.Rows[0]["COMPANYID"]);
		dsTemp = GetDataTable("SELECT CURRCODE FROM COMPANY WHERE COMPANYID = "+Companyid);
		if(KayıtVarmi(dsTemp)) SystemDoviz = dsTemp.Rows[0]["CURRCODE"].ToString();
	}

    /// <summary>
    /// Loads connection and default settings from SYSTEM.XML under ProgramPath, reading the file
    /// again for every key. Absent keys give empty strings, and 0 for the numeric ones. It returns
    /// true whenever it does not throw.
    /// </summary>
    public bool GetSystemIni()
    {
        ServerName = XmlDegerAl("SYSTEM.XML", "SERVERNAME");
        DatabaseName = XmlDegerAl("SYSTEM.XML", "DATABASE");
        Sqluser = XmlDegerAl("SYSTEM.XML", "SQLUSERNAME");
        Sqlpass = XmlDegerAl("SYSTEM.XML", "SQLUSERPASS");
        ApiKey = XmlDegerAl("SYSTEM.XML", "APIKEY");
        xlspath = XmlDegerAl("SYSTEM.XML", "PATH");
        tema = XmlDegerAl("SYSTEM.XML", "TEMA");
        VCashID = StrToInt(XmlDegerAl("SYSTEM.XML", "VCASHID"));
        VDepotID = StrToInt(XmlDegerAl("SYSTEM.XML", "VDEPOTID"));
        Companyid = StrToInt(XmlDegerAl("SYSTEM.XML", "COMPANYID"));
        RECEIPTYPETUBORG = StrToInt(XmlDegerAl("SYSTEM.XML", "RECEIPTYPETUBORG"));
        RECEIPTYPEULUDAG = StrToInt(XmlDegerAl("SYSTEM.XML", "RECEIPTYPEULUDAG"));
        RECEIPTYPENESTLE = StrToInt(XmlDegerAl("SYSTEM.XML", "RECEIPTYPENESTLE"));
        RECEIPTYPETAHSILAT= StrToInt(XmlDegerAl("SYSTEM.XML", "RECEIPTYPETAHSILAT"));
        RECEIPTYPEIADE = StrToInt(XmlDegerAl("SYSTEM.XML", "RECEIPTYPEIADE"));
        if (XmlDegerAl("SYSTEM.XML", "VROOT") == "Checked") VRoot = RL.SatisSiparis_103;
        else VRoot = RL.SatisFatura_101;
        return true;
    }

    public string DecimalSeperator()
    {
        return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }

    /// <summary>
    /// Rounds to Hane decimals by looking at the scaled fraction rounded to one digit: below 0.5 it
    /// truncates, otherwise it rounds up. 2.345 with Hane 2 gives 234.5 and then 2.35. 2.3449 gives
    /// a fraction of 0.49, which rounds to 0.5, so it also becomes 2.35, while 2.3444 gives 2.34.
    /// </summary>
    internal double CutRound(double Total, int Hane)
    {
        double CutRound = Total * Power(10, Hane);
        if (RoundTo(Frac(CutRound), 1) < 0.5)
            CutRound = CutRound - Frac(CutRound);
        else
            CutRound = CutRound - Frac(CutRound) + 1;
        CutRound = CutRound / Power(10, Hane);
        return CutRound;
    }

    /// <summary>
    /// Applies each percentage to what remains after the previous ones and rounds only the final
    /// discount. 200 with 10 and 10 gives 20 + 18 = 38, not 40; zero rates add nothing.
    /// </summary>
    internal double IskontoBul(double Value, double[] Args)
	{  
		double Bakiye, Tutar;  
		double Iskonto = 0;  
		for (int i = 0; i<Args.Length; i++)
		{
			Bakiye = Value - Iskonto;   
			Tutar = Bakiye * Args[i] / 100;   
			Iskonto = Iskonto + Tutar;
		} 
		Iskonto = MyRound(Iskonto); 
		return Iskonto;
    }

    /// <summary>
    /// Equality with a relative tolerance of 1E-07: the values are equal when they match exactly or
    /// when their ratio is within 1E-07 of 1. So 100 and 100.000001 are equal, but any nonzero
    /// value compared with 0 is not.
    /// </summary>
    internal bool FloatsEqual(double X, double Y) 
	{ 
		Boolean FloatsEqual = false; 
		try 
		{  
			if(Y == 0) FloatsEqual = (X == Y || Math.Abs(1.0 - Y / X) <=  1E-07);
				else FloatsEqual = (X == Y ||  Math.Abs(1.0 - X / Y) <= 1E-07);
		}  
		catch
		{ 
			FloatsEqual = false;
		} 
		return FloatsEqual;
	}

    /// <summary>
    /// Removes an included percentage: the value divided by (100 + rate) / 100. A non-positive rate
    /// returns the value as it is.
    /// </summary>
    internal double NetBulValue(double Value, double Oran)
	{
		if(Oran > 0) return Value / ((100+Oran) / 100);
		return Value;
	}

    /// <summary>
    /// Percentage of a value, but 0 when either the value or the rate is not positive, so negative
    /// amounts get no charge here.
    /// </summary>
    internal double OranBulValue(double Value, double Oran) 
	{  
		if(Value>0 && Oran>0) return Value * Oran / 100;
		return 0;
	}

	/// <summary>
	/// The field is parsed from its text, so empty, DBNull or unparsable fields count as 0.
	/// </summary>
	internal double OranBul(object Field, double Oran) 
	{ 
		return OranBulValue(StrToFloat(Field.ToString()), Oran);
	}

	/// <summary>
	/// ACTID for an exact NAME match in this company, or 0 when nothing matches or the query fails;
	/// a null name is searched as an empty string. With several matches, the first returned row
	/// wins.
	/// </summary>
	public int GetActId(string VActNo)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "NAME", VActNo ?? "");
		using(DataTable dt = GetDataTableParam("SELECT ACTID FROM VE_ACTCONTACTS WHERE "+CompanyWhere()+" AND NAME = @NAME", SQLParams))
		{
			int result = 0; 
			if(!KayıtVarmi(dt))

			{
				result = 0;

			}
			else result = FieldToInt(dt.Rows[0]["ACTID"]);
			return result;
		}
	}

	/// <summary>
	/// BANKID for an exact BANKNAME in this company, or 0 when nothing matches or the query fails.
	/// </summary>
	public int GetBankId(string VBankName)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "BANKNAME", VBankName ?? "");
		using(DataTable dt = GetDataTableParam("SELECT BANKID FROM BANK WHERE "+CompanyWhere()+" AND BANKNAME = @BANKNAME", SQLParams))
		{
			int result = 0; 
			if(!KayıtVarmi(dt))

			{
				result = 0;

			}
			else result = FieldToInt(dt.Rows[0]["BANKID"]);
			return result;
		}
	}

	/// <summary>
	/// EMPLOYEENO for an exact EMPLOYEENAME in this company, or an empty string when nothing
	/// matches or the query fails.
	/// </summary>
	public string GetEmployeeNO(string VEmployeName)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "EMPLOYEENAME", VEmployeName ?? "");
		using(DataTable dt = GetDataTableParam("SELECT EMPLOYEENO FROM EMPLOYEE WHERE "+CompanyWhere()+" AND EMPLOYEENAME = @EMPLOYEENAME", SQLParams))
		{
			string result = "";
			if(!KayıtVarmi(dt))

			{
				result = "";

			}
			else result = dt.Rows[0]["EMPLOYEENO"].ToString();
			return result;
		}
	}

	/// <summary>
	/// STOCKID for an exact STOCKNO in this company, or 0 when nothing matches or the query fails.
	/// </summary>
	public int GetStockId(string VStokNo)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "STOCKNO", VStokNo ?? "");
		using(DataTable dt = GetDataTableParam("SELECT STOCKID FROM STOCK WHERE "+CompanyWhere()+" AND STOCKNO = @STOCKNO", SQLParams))
		{
			int result = 0; 
			if(!KayıtVarmi(dt))

			{
				result = 0;

			}
			else result = FieldToInt(dt.Rows[0]["STOCKID"]);
			return result;
		}
	}

	/// <summary>
	/// Unit name through the stock's UNITID joined to STOCKUNIT in the same company; "AD" when no
	/// row is found or the query fails.
	/// </summary>
	private string GetUnitName(string stockid)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "STOCKID", stockid ?? "");
		DataTable dt = GetDataTableParam("SELECT SU.UNITNAME FROM STOCK S , STOCKUNIT SU WHERE S.COMPANYID = SU.COMPANYID AND S.UNITID = SU.UNITID "+
			" AND S.COMPANYID ="+Companyid.ToString() +" AND S.STOCKID = @STOCKID", SQLParams);
		if(KayıtVarmi(dt)) return dt.Rows[0]["UNITNAME"].ToString();
		else return "AD";
	}

	/// <summary>
	/// First UNITID of the stock in this company, or 0 when the stock has no row.
	/// </summary>
	public int GetUnitId(int StockID)
	{
		DataTable dt = GetDataTable("select TOP 1 UNITID FROM STOCK WHERE STOCKID = "+StockID+" AND "+CompanyWhere());
		if(dt.Rows.Count > 0)
		{
			return FieldToInt(dt.Rows[0][0]);
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Reads the settings from system.ini as six lines in fixed order: server, database, user,
	/// password, company id, period id. A short file yields null for the remaining lines, and the
	/// numeric ones become 0 through StrToInt.
	/// </summary>
	public bool getsystemini()
	{
		Rsysini = new StreamReader(ProgramPath + "system.ini");
		ServerName = Rsysini.ReadLine();

		DatabaseName = Rsysini.ReadLine();
		Sqluser = Rsysini.ReadLine();
		Sqlpass = Rsysini.ReadLine();
		Companyid = StrToInt(Rsysini.ReadLine());
		Cperiodid = StrToInt(Rsysini.ReadLine());
		Rsysini.Close();
		return true;
	}

	/// <summary>
	/// Maps Windows virtual-key codes to button names: 112–120 give F1–F9, 13 gives Enter, 27
	/// Escape, and 37–40 the arrow keys. Any other code gives an empty string.
	/// </summary>
	public string GetTusName(int KeyValue)
	{
		string VName = "";
		if(KeyValue == 112) VName = "btnF1";
		if(KeyValue == 113) VName = "btnF2";
		if(KeyValue == 114) VName = "btnF3";
		if(KeyValue == 115) VName = "btnF4";
		if(KeyValue == 116) VName = "btnF5";
		if(KeyValue == 117) VName = "btnF6";
		if(KeyValue == 118) VName = "btnF7";
		if(KeyValue == 119) VName = "btnF8";
		if(KeyValue == 120) VName = "btnF9";
		if(KeyValue == 13) VName = "btnEnter";
		if(KeyValue == 27) VName = "btnEsc";
		if(KeyValue == 37) VName = "btnLeft";
		if(KeyValue == 38) VName = "btnUp";
		if(KeyValue == 39) VName = "btnRight";
		if(KeyValue == 40) VName = "btnDown";
		return VName;
	}

	/// <summary>
	/// Parses the value's text in the current culture; empty text, DBNull, null and unparsable
	/// values all give 0.
	/// </summary>
	public double FieldToFloat(object dt)
	{
		try
		{
			if(dt.ToString() == "") return 0;

			return Convert.ToDouble(dt.ToString());
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Empty, null or unparsable values become 01.01.1900, the same value TarihBos returns, which
	/// callers test for. That text means 1 January in both day-first and month-first cultures.
	/// </summary>
	public DateTime FieldToDateTime(object dt)
	{
		try
		{
			if(dt.ToString() == "") return Convert.ToDateTime("01.01.1900");
			return Convert.ToDateTime(dt.ToString());
		}
		catch
		{
			return Convert.ToDateTime("01.01.1900");
		}
	}

	public DateTime TarihBos()
	{
		return Convert.ToDateTime("01.01.1900");
	}

	/// <summary>
	/// Rounds instead of truncating: the "##0" format rounds halves away from zero, so 2.5 gives 3
	/// and 2.4 gives 2. Values outside the int range give 0.
	/// </summary>
	public int FieldToInt(object dt)
	{
		try
		{
			double value = FieldToFloat(dt);
			return Convert.ToInt32(value.ToString("##0"));
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Starts with a space and has no trailing AND, so callers add " AND ..." after it.
	/// </summary>
	public string CompanyWhere()
	{
		return " COMPANYID = " + Companyid;
	}

	/// <summary>
	/// Shift name for a PSHIFTTIME id in this company. It returns an empty string when no row is
	/// found, because the failing Rows[0] access is caught.
	/// </summary>
	public string GetVardiya(int vardiyaref)
	{
		try
		{
			string SqlStr = "SELECT PSHIFTTIMEID, SHIFT FROM PSHIFTTIME " + " WHERE COMPANYID = " + Companyid
				+ " AND PSHIFTTIMEID = " + vardiyaref;
			DataTable dt_ =  GetDataTable(SqlStr);
			return dt_.Rows[0]["SHIFT"].ToString();
		}
		catch
		{
			return "";
		}
	}

	/// <summary>
	/// Queues a message for the device linked to a workstation. It reads the DEVICEID from
	/// DCASCEWS, takes a new DCASMSGID, inserts the message into DCASMSG, then inserts a delivery
	/// row into DCASMSGDET with STATUS 2 and READED 0. It returns false when the workstation has no
	/// device. Errors are logged and thrown again with only the message text.
	/// </summary>
	public bool DcasMesajEkle(int PworkstationId, string Mesaj, bool PidRefresh, int pid)
	{
		try
		{
			DataTable DCMsgData = GetDataTable("SELECT DEVICEID FROM DCASCEWS "
				+ " WHERE COMPANYID = "+Companyid+" AND PWORKSTATIONID = "+PworkstationId+"");
			ArrayList SQLParams = new ArrayList();
			if(DCMsgData.Rows.Count > 0)
			{
				int DcasMsgId = GetTableMaxValue("VE_DCASMSG", "DCASMSGID", "");
				SQLParams.Clear();
				AddParams(SQLParams, "COMPANYID", Companyid);
				AddParams(SQLParams, "DCASMSGID", DcasMsgId);
				AddParams(SQLParams, "MESSAGE", Mesaj);
				AddParams(SQLParams, "MESSAGETYPE", 0);
				AddParams(SQLParams, "STATUS", 2);
				AddParams(SQLParams, "INSERTDATE", DateTime.Now);
				
				InsertTable("DCASMSG", SQLParams);
				// Cleared so the detail insert carries only its own columns, since InsertTable
				// turns every parameter in the list into a column.
				SQLParams.Clear();
				AddParams(SQLParams, "COMPANYID", Companyid);
				AddParams(SQLParams, "DCASMSGID", DcasMsgId);
				AddParams(SQLParams, "DEVICEID", StrToInt(DCMsgData.Rows[0]["DEVICEID"].ToString()));
				AddParams(SQLParams, "STATUS", 2);
				AddParams(SQLParams, "READED", 0);
				AddParams(SQLParams, "PID", pid);
				AddParams(SQLParams, "PIDREFRESH", PidRefresh);
				AddParams(SQLParams, "INSERTDATE", DateTime.Now);
				InsertTable("DCASMSGDET", SQLParams);				
				return true;
			}
		}
		catch(Exception EX)
		{
			WriteLog("DcasMesajEkle Hata : " + EX.Message);
			throw new Exception(EX.Message);
		}
		return false;
	}

	/// <summary>
	/// Time-of-day part of a date or time text. Text that cannot be parsed becomes
	/// DateTime.MinValue in StrToDateTime, whose time of day is 00:00:00.
	/// </summary>
	public TimeSpan StrToTimeSpan(string value)
	{
		try
		{
			DateTime newdate = StrToDateTime(value);
			return newdate.TimeOfDay;
		}
		catch
		{
			return TimeSpan.ParseExact("00:00:00", "HH\\:mm\\:ss",
				System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public string TimeKontrol(string Saat)
	{ // bazı zamanlarda exception hatası çıkıyor bu fonksiyonla görülmemiş hatanın çözülmesi bekleniyor
		try
		{
			// "24:00:00" becomes 23:59:59, text rejected by Convert.ToDateTime becomes 00:00:00,
			// and anything else comes back unchanged.
			if(Saat == "24:00:00") return "23:59:59";
			Convert.ToDateTime(Saat);
			return Saat;
		}
		catch
		{
			return "00:00:00";
		}
		
	}

	public string TimeKontrol2(string Saat)
	{ // bazı zamanlarda exception hatası çıkıyor bu fonksiyonla görülmemiş hatanın çözülmesi bekleniyor
		try
		{
			// Here midnight "00:00:00" is the value that becomes 23:59:59, so a midnight time maps
			// to the last second of that day.
			if(Saat == "00:00:00") return "23:59:59";
			Convert.ToDateTime(Saat);
			return Saat;
		}
		catch
		{
			return "00:00:00";
		}
		
	}

	/// <summary>
	/// Parses with the current culture; failures return DateTime.MinValue instead of throwing.
	/// </summary>
	public DateTime StrToDateTime(string Tarih)
	{
		try
		{
			Tarih.Replace("-", ".");
			return Convert.ToDateTime(Tarih);
		}
		catch
		{
			return DateTime.MinValue;
		}
	}

	/// <summary>
	/// Id of the stop cause with this number, looked up without a company filter. It returns −999
	/// when no row matches or the lookup fails.
	/// </summary>
	public int GetPSTOPCAUSEID(string PSTOPCAUSENO)
	{
		int vrv;
		try
		{
			ArrayList SQLParams = new ArrayList();
			AddParams(SQLParams, "PSTOPCAUSENO", PSTOPCAUSENO ?? "");
			dsPStC = GetDataTableParam("SELECT PSTOPCAUSEID FROM PSTOPCAUSE " +
				" WHERE PSTOPCAUSENO = @PSTOPCAUSENO", SQLParams);
			if(dsPStC.Rows.Count > 0)
				vrv = StrToInt(dsPStC.Rows[0]["PSTOPCAUSEID"].ToString());
			else
				vrv = -999;
		}
		catch(SqlException dbError)
		{
			WriteLog("PerDegisimYaz Sql : " + dbError.Message);
			vrv = -999;
		}
		catch(Exception E)
		{
			WriteLog("PerDegisimYaz: " + E.Message);
			vrv = -999;
		}
		return vrv;
	}

	/// <summary>
	/// Reloads the active shifts into dtShift and reports whether the shift containing the current
	/// server-adjusted time is named vardiya. Once a shift has matched, later rows are not checked.
	/// Any error returns true.
	/// </summary>
	public bool GetVardiyaDogrumu(string vardiya, string PLineId)
	{
		try
		{
			string sqlstr;
			bool Donecek = false;
		  
			sqlstr = "SELECT PSHIFTTIMEID, SHIFT, STARTTIME, FINISHTIME FROM PSHIFTTIME " + " WHERE COMPANYID = " + Companyid + " AND STATUS = 2"  ;

			dtShift = GetDataTable(sqlstr);
			 
			for(int i = 0; i <= dtShift.Rows.Count - 1; i++)
			{
				if(!Donecek)
				{
					// When the start is before the finish, the shift lies within one day and only
					// the times of day are compared.
					if(Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay < Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
					{
						if(GetDateTime().TimeOfDay >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay && GetDateTime().TimeOfDay <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
							Donecek = dtShift.Rows[i]["SHIFT"].ToString() == vardiya;
					}
					else
					{
						// A shift that crosses midnight: the current time is placed on 01.01.1900
						// and compared with the stored STARTTIME and FINISHTIME as full
						// date-times. The else branch accepts times from midnight up to
						// FINISHTIME.
						if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()) &
							Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
						{
							Donecek = dtShift.Rows[i]["SHIFT"].ToString() == vardiya;
						}
						else if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime("01.01.1900 00:00:00") & Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
							Donecek = dtShift.Rows[i]["SHIFT"].ToString() == vardiya;
					}
				}
			}
			return Donecek;
		}
		catch
		{
			return true;
		}
	}

	/// <summary>
	/// True when the shift that contains the current time has a name different from vardiya. False
	/// when no shift contains it, and true on any error. dtShift is loaded only if it has never
	/// been loaded, so the cached rows may be older than PSHIFTTIME.
	/// </summary>
	public bool VardiyaDegisimZamanimi(string vardiya)
	{
		try
		{
			if(dtShift == null)
			{
				GetVardiyaRef("1", "1");
			}
			for(int i = 0; i <= dtShift.Rows.Count - 1; i++)
			{
				if(Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay < Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
				{
					if(GetDateTime().TimeOfDay >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay && GetDateTime().TimeOfDay <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
						return dtShift.Rows[i]["SHIFT"].ToString() != vardiya;

				}

				else
				{
					if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()) &&
									  Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
					{
						return dtShift.Rows[i]["SHIFT"].ToString() != vardiya;
					}
					else if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime("01.01.1900 00:00:00") &
						Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
					{
						return dtShift.Rows[i]["SHIFT"].ToString() != vardiya;
					}
				}

			}
			return false;
		}
		catch
		{
			return true;
		}
	}

	/// <summary>
	/// Name of the shift that contains the current time, taken from the cached dtShift. It returns
	/// "1" when no shift contains it or when an error occurs.
	/// </summary>
	public string GetYeniVardiya(string vardiya, string PlineId)
	{
		try
		{
			if(dtShift == null)
			{
				GetVardiyaRef("1", "1");
			}
			for(int i = 0; i <= dtShift.Rows.Count - 1; i++)
			{
				if(Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay < Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
				{
					if(GetDateTime().TimeOfDay >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()).TimeOfDay && GetDateTime().TimeOfDay <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()).TimeOfDay)
						return dtShift.Rows[i]["SHIFT"].ToString();
				}
					
				else
				{
					if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime(dtShift.Rows[i]["STARTTIME"].ToString()) &&
									  Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
					{
						return dtShift.Rows[i]["SHIFT"].ToString();
					}
					else if(Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) >= Convert.ToDateTime("01.01.1900 00:00:00") &
						Convert.ToDateTime("01.01.1900 " + GetDateTime().TimeOfDay) <= Convert.ToDateTime(dtShift.Rows[i]["FINISHTIME"].ToString()))
					{
						return dtShift.Rows[i]["SHIFT"].ToString();
					}
				}
			}
			return "1";
		}
		catch
		{
			return "1";
		}
	}

	/// <summary>
	/// One parameter per column from the first row, each holding the raw cell value under the
	/// column's name. An empty table throws on Rows[0].
	/// </summary>
	public ArrayList DataTableToArrayList(DataTable SendData, string TblName)
	{
		ArrayList VReturn = new ArrayList();
		for(int i = 0; i <= SendData.Columns.Count - 1; i++)
		{
			AddParams(VReturn, SendData.Columns[i].ColumnName, SendData.Rows[0][i]);
		}
		return VReturn;
	}

	/// <summary>
	/// Generic id lookup: reads ResultField from tblname where SendField equals the given value in
	/// this company, and returns 0 when nothing matches. The table and column names go into the SQL
	/// text as given; only the value is passed as a parameter.
	/// </summary>
	public int GetTblId(string tblname, string SendField, string SendFieldValue, string ResultField)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "SENDFIELDVALUE", SendFieldValue ?? "");
		DataTable VData = GetDataTableParam("SELECT "+ResultField+" FROM "+tblname+" WHERE COMPANYID = "+Companyid+" AND "+SendField+" = @SENDFIELDVALUE", SQLParams);
		if(VData.Rows.Count > 0) return StrToInt(VData.Rows[0][ResultField].ToString());
		else return 0;
	}

	/// <summary>
	/// Reloads the active shifts into dtShift and returns the PSHIFTTIMEID of the first shift named
	/// vardiya, or 0. Other shift methods call it with "1" just to fill dtShift.
	/// </summary>
	public int GetVardiyaRef(string vardiya, string PLineId)
	{
		try
		{
			  

			string trefsql = "SELECT PSHIFTTIMEID, SHIFT, STARTTIME, FINISHTIME FROM PSHIFTTIME "+
				" WHERE COMPANYID = "+Companyid+" AND STATUS = 2" ;
			 
			dtShift = GetDataTable(trefsql);
			 
			for(int i = 0; i <= dtShift.Rows.Count - 1; i++)
			{
				if(vardiya == dtShift.Rows[i]["SHIFT"].ToString()) return StrToInt(dtShift.Rows[i]["PSHIFTTIMEID"].ToString());
			}
			  
			return 0;
		}
		catch(Exception E)
		{
			WriteLog("Get Shift : " + E.Message);
			return 0;
		}
	}

	/// <summary>
	/// Name of the stop cause with this number in this company; an empty string when no row matches
	/// or the lookup fails.
	/// </summary>
	public string GetPSTOPCAUSENAME(string PSTOPCAUSENO)
	{
		string VResult;
		try
		{
			ArrayList SQLParams = new ArrayList();
			AddParams(SQLParams, "PSTOPCAUSENO", PSTOPCAUSENO ?? "");
			dsPStC = GetDataTableParam("SELECT PSTOPCAUSEID, PSTOPCAUSENAME, DURATION FROM PSTOPCAUSE "
				+ " WHERE COMPANYID = " + Companyid + " AND PSTOPCAUSENO = @PSTOPCAUSENO", SQLParams);
			
			if(dsPStC.Rows.Count > 0)
				VResult = dsPStC.Rows[0]["PSTOPCAUSENAME"].ToString();
			else
				VResult = "";
			
		}
		catch(SqlException dbError)
		{
			WriteLog("GetPSTOPCAUSENAME Sql : " + dbError.Message);
			VResult = "";
		}
		catch(Exception E)
		{
			WriteLog("GetPSTOPCAUSENAME: " + E.Message);
			VResult = "";
		}
		return VResult;
	}

	/// <summary>
	/// Builds a SQL Server connection string for the main or the mirror server, closes any previous
	/// connection and opens a new one. The pool for that connection string is cleared first, so no
	/// pooled connection is reused. When no period is set yet, it is looked up right after opening.
	/// SQL errors are logged, stored in ConHata and reported as false; other exceptions propagate
	/// to the caller.
	/// </summary>
	public bool Connectdb()
	{
		try
		{
			if(PworkstationNo != "")
			{
				// A different workstation id sends the next attempt to the main server.
				if(Deviceid != PworkstationNo) MirroraGec = false;
				Deviceid = PworkstationNo;
			}
			string ConnString;
			
			if(MirroraGec)
			{
				ConnString = String.Format("Data Source={0};" +
					"Initial Catalog={1};User Id={2};Password={3};" +
					"Current Language=Turkish;Application Name={4};Workstation ID={5}",
					MirrorServer, DatabaseName, Sqluser, Sqlpass, AppName, Deviceid);
			}
			else
			{
				ConnString = String.Format("Data Source={0};" +
					"Initial Catalog={1};User Id={2};Password={3};" +
					"Current Language=Turkish;Application Name={4};Workstation ID={5}",
					ServerName, DatabaseName, Sqluser, Sqlpass, AppName, Deviceid);    
			}
			ConHata = "";
			if(dbGlobal != null) dbGlobal.Close();
			dbGlobal = new SqlConnection(ConnString);
			SqlConnection.ClearPool(dbGlobal);
			if(dbGlobal.State != ConnectionState.Open)
			{
				dbGlobal.Open();
			}
			if(Cperiodid == 0) SetServerPeriodID();
			return true;
		}
		catch(SqlException dbError)
		{
			if(MirroraGec)
				WriteLog("Lorvilio Mirror Server'a Bağlanırken Hata : " + dbError.Message);
			else
				WriteLog("Lorvilio Server'a Bağlanırken Hata : " + dbError.Message);
			ConHata = dbError.Message;
			return false;
		}
	}

	/// <summary>
	/// Index of the first row whose vfield text equals vvalue exactly, or −1 when there is none.
	/// </summary>
	public int Locate(DataTable tmpData, string vfield, string vvalue)
	{
		int Vresult = -1;
		for(int i = 0; i <= tmpData.Rows.Count - 1; i++)
		{
			if(tmpData.Rows[i][vfield].ToString() == vvalue)
			{
				Vresult = i;
				break;
			}
		}
		return Vresult;
	}

	/// <summary>
	/// Splits a count of seconds into days, hours, minutes and seconds and lists only the nonzero
	/// parts. "90061" gives " 1 g 1 sa 1 dk 1 sn"'s parts after "1 g", that is "1 g 1 sa 1 dk 1
	/// sn". Without a day part the result begins with a space, and 0 gives an empty string.
	/// </summary>
	public string GetTarihFormatliSn(string VSn)
	{
		// Saniye Bilgisi Tarih Formatına Çeviriliyor
		string VsnZaman = "";
		if(VSn == "") return VsnZaman;
		int VsnGun = StrToInt(VSn) / (24 * 3600);
		int VsnSat = (StrToInt(VSn) - (VsnGun) * (24 * 3600)) / 3600;
		int VsnDak = (StrToInt(VSn) - (VsnGun) * (24 * 3600) - VsnSat * 3600) / 60;
		int VsnSan = StrToInt(VSn) - (VsnGun) * (24 * 3600) - (VsnSat) * 3600 - (VsnDak) * 60;
		if(VsnGun > 0) VsnZaman = VsnGun + " g";
		if(VsnSat > 0) VsnZaman = VsnZaman + " " + VsnSat + " sa";
		if(VsnDak > 0) VsnZaman = VsnZaman + " " + VsnDak + " dk";
		if(VsnSan > 0) VsnZaman = VsnZaman + " " + VsnSan + " sn";
		return VsnZaman;
	}

	/// <summary>
	/// Same split, but seconds are left out, so a value under 60 gives an empty string.
	/// </summary>
	public string GetTarihFormatliDk(string VSn)
	{
		// Saniye Bilgisi Tarih Formatına Çeviriliyor
		string VsnZaman = "";
		if(VSn == "") return VsnZaman;
		int VsnGun = StrToInt(VSn) / (24 * 3600);
		int VsnSat = (StrToInt(VSn) - (VsnGun) * (24 * 3600)) / 3600;
		int VsnDak = (StrToInt(VSn) - (VsnGun) * (24 * 3600) - VsnSat * 3600) / 60;
		int VsnSan = StrToInt(VSn) - (VsnGun) * (24 * 3600) - (VsnSat) * 3600 - (VsnDak) * 60;
		if(VsnGun > 0) VsnZaman = VsnGun + " g";
		if(VsnSat > 0) VsnZaman = VsnZaman + " " + VsnSat + " sa";
		if(VsnDak > 0) VsnZaman = VsnZaman + " " + VsnDak + " dk";
		return VsnZaman;
	}

	/// <summary>
	/// Compares the two numbers as text formatted to HaneSayi decimals (1–8), so the format's
	/// rounding decides. 1.234 and 1.2349 both print as 1.23 with two digits and compare equal. Any
	/// other HaneSayi gives false.
	/// </summary>
	public bool FloatKarsilastir(double Deger1, double Deger2, int HaneSayi) 
	{
		if(HaneSayi == 1) 
			return Deger1.ToString("0.#") == Deger2.ToString("0.#");
	
		if(HaneSayi == 2) 
			return Deger1.ToString("0.##") == Deger2.ToString("0.##");
	
		if(HaneSayi == 3) 
			return Deger1.ToString("0.###") == Deger2.ToString("0.###");
	
		if(HaneSayi == 4) 
			return Deger1.ToString("0.####") == Deger2.ToString("0.####");
	
		if(HaneSayi == 5) 
			return Deger1.ToString("0.#####") == Deger2.ToString("0.#####");
	
		if(HaneSayi == 6) 
			return Deger1.ToString("0.######") == Deger2.ToString("0.######");
	
		if(HaneSayi == 7) 
			return Deger1.ToString("0.#######") == Deger2.ToString("0.#######");
	
		if(HaneSayi == 8) 
			return Deger1.ToString("0.########") == Deger2.ToString("0.########");

		return false;
	}

	/// <summary>
	/// Encodes the image as GIF into a byte array.
	/// </summary>
	public byte[] imageToByteArray(System.Drawing.Image imageIn)
	{
		MemoryStream ms = new MemoryStream();
		imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
		return ms.ToArray();
	}

	/// <summary>
	/// Accepts either '.' or ',' as the decimal separator by replacing both with the culture's
	/// separator, so "1.5" and "1,5" both give 1.5. Text with grouping, such as "1.234,5", ends up
	/// with two separators and gives 0. A lone "-" or "--", empty text, null and "Infinity" also
	/// give 0.
	/// </summary>
	public double StrToFloatWithDesSep(string str)
	{
		if(str == null) str = "";
		try
		{
			if(str == "-" || str == "--") str = "0";
			str = str.Trim();
			str = str.Replace(".", DecimalSeperator());
			str = str.Replace(",", DecimalSeperator());
			if(str == "" | str == "Infinity") return 0;
			return Convert.ToDouble(str);
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Parses in the current culture; empty or unparsable text gives 0, and null also gives 0.
	/// </summary>
	public double StrToFloat(string str)
	{
		try
		{
			if(str == "") return 0;
			return Convert.ToDouble(str);
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Returns the id of the named grade, creating the STOCKGRADEDEF row with a new id when none
	/// exists. It then adds a STOCKGRADE link between the stock and the grade if one is not already
	/// there. New rows are inserted with INSERTUSERID −8.
	/// </summary>
	public int GradeEkle(int StockId, string GradeName)
	{
		int GradeId = 0;
		ArrayList GradeParams = new ArrayList();
		AddParams(GradeParams, "GRADENAME", GradeName ?? "");
		DataTable dt_Grade = GetDataTableParam("SELECT GRADEID FROM STOCKGRADEDEF (NOLOCK) WHERE COMPANYID = "+Companyid+" AND GRADENAME = @GRADENAME", GradeParams); 
		ArrayList SQLParams = new ArrayList();
		if(dt_Grade.Rows.Count == 0)
		{
			SQLParams.Clear();
			GradeId = GetTableMaxValue("STOCKGRADEDEF", "GRADEID", "");
			AddParams(SQLParams, "COMPANYID", Companyid);
			AddParams(SQLParams, "GRADEID", GradeId);
			AddParams(SQLParams, "GRADENAME", GradeName);
			AddParams(SQLParams, "INSERTUSERID", -8);
			AddParams(SQLParams, "INSERTDATE", DateTime.Now);
			InsertTable("STOCKGRADEDEF", SQLParams);
		}
		else GradeId = StrToInt(dt_Grade.Rows[0]["GRADEID"].ToString());
		 
		dt_Grade = GetDataTable("SELECT GRADEID FROM STOCKGRADE (NOLOCK) WHERE COMPANYID = "+Companyid+" AND STOCKID = "+StockId+" AND "+
			"GRADEID = "+GradeId+"");
		if(dt_Grade.Rows.Count == 0)
		{
			SQLParams.Clear();
			AddParams(SQLParams, "COMPANYID", Companyid);
			AddParams(SQLParams, "STOCKID", StockId);
			AddParams(SQLParams, "GRADEID", GradeId);
			AddParams(SQLParams, "STOCKGRADEID", 0);
			AddParams(SQLParams, "INSERTUSERID", -8);
			AddParams(SQLParams, "INSERTDATE", DateTime.Now);
			InsertTable("STOCKGRADE", SQLParams);
		}
		else GradeId = StrToInt(dt_Grade.Rows[0]["GRADEID"].ToString());
		return GradeId;
	}

	/// <summary>
	/// Returns the STOCKLOTSID for this stock, grade and lot number. When no such lot exists it
	/// inserts one with a new id from GetTableMaxValue, zeros in the reference columns and
	/// INSERTUSERID −8. Errors are thrown again as plain exceptions whose message starts with the
	/// lot error text.
	/// </summary>
	public int StokLotEkle(int StockId, int GradeId,
		string LotNo, string oppLotNo, string BatchNo, DateTime EntryDate, string Desc, int EntryExit)
	{
		try
		{
			ArrayList LotParams = new ArrayList();
			AddParams(LotParams, "LOTNO", LotNo ?? "");
			DataTable dt_StockLots = GetDataTableParam("SELECT * FROM STOCKLOTS WHERE COMPANYID = "+Companyid+" AND STOCKID = "+StockId+" AND "+
				"GRADEID = "+GradeId+" AND LOTNO = @LOTNO", LotParams);
			if(dt_StockLots.Rows.Count == 0)
			{
				ArrayList SQLParams = new ArrayList();
				int StockLotsID = GetTableMaxValue("STOCKLOTS", "STOCKLOTSID", "");
				AddParams(SQLParams, "COMPANYID", Companyid);
				AddParams(SQLParams, "STOCKLOTSID", StockLotsID);
				AddParams(SQLParams, "STOCKID", StockId);
				AddParams(SQLParams, "LOTNO", LotNo);
				AddParams(SQLParams, "GRADEID", GradeId);
				AddParams(SQLParams, "OPPLOTNO", oppLotNo);
				AddParams(SQLParams, "BATCHNO", BatchNo);
				AddParams(SQLParams, "QUALITYDOCNO", "");
				AddParams(SQLParams, "OPPQUALITYDOCNO", "");
				AddParams(SQLParams, "ENTRYDATE", EntryDate);
				AddParams(SQLParams, "ACTID", 0);
				AddParams(SQLParams, "DESCRIPTION", Desc);
				AddParams(SQLParams, "ENTRYEXIT", EntryExit);
				AddParams(SQLParams, "LOTBLOCKED", 0);
				AddParams(SQLParams, "ROOTPORDERSID", 0);
				AddParams(SQLParams, "PROJECTID", 0);
				AddParams(SQLParams, "USEITEMNO", 0);
				AddParams(SQLParams, "PPROTREEID", 0);
				AddParams(SQLParams, "ITEMID", 0);
				AddParams(SQLParams, "REVITEMNO", 0);
				AddParams(SQLParams, "INSERTUSERID", -8);
				AddParams(SQLParams, "INSERTDATE", DateTime.Now);
				AddParams(SQLParams, "GLBALERTID", 0);
				InsertTable("STOCKLOTS", SQLParams);
				 
				return StockLotsID;
			}
			return StrToInt(dt_StockLots.Rows[0]["STOCKLOTSID"].ToString());
		}
		catch(SqlException dbError)
		{
			throw new Exception("Lot Kaydında Hata SQL : " + dbError.Message);
		}
		catch(Exception E)
		{
			throw new Exception("Lot Kaydında Hata : " + E.Message);
		}

	}

	/// <summary>
	/// Parses in the current culture; empty or unparsable text gives 0.
	/// </summary>
	public decimal StrToDecimal(string str) 
	{
		try
		{
			if(str == "") return 0;
			return Convert.ToDecimal(str);
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Convert.ToDecimal throws for NaN, infinities and values beyond decimal's range; those give 0
	/// here.
	/// </summary>
	public decimal FloatToDecimal(double value) {
		try
		{
			return Convert.ToDecimal(value);
		}
		catch
		{
			return 0;
		}

	}

	/// <summary>
	/// Writes the user message, then one log line per stack frame with file, method, line and
	/// column. File and line numbers appear only when debug symbols are available.
	/// </summary>
	public void ExceptionLog(Exception ex, bool ShowMessage, string UserMesaj)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(ex, true);
		System.Diagnostics.StackFrame[] Frames = stackTrace.GetFrames();
		string Message;
		int sayi = 0;
		WriteLog(UserMesaj);
		foreach(System.Diagnostics.StackFrame f in Frames)
		{
			sayi++;
			Message = "Sayı : " + sayi + " File : " + f.GetFileName() + " Metod : "
				+ f.GetMethod().Name + " Line : " + f.GetFileLineNumber() + " Col Number" + f.GetFileColumnNumber();
			WriteLog("Exception " +  ex.Message + " Hata : " + Message);
		}

	}

	/// <summary>
	/// Same frame-by-frame logging, without the user message line.
	/// </summary>
	public void SqlExceptionLog(Exception ex, bool ShowMessage, string UserMesaj)
	{
		System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(ex, true);
		System.Diagnostics.StackFrame[] Frames = stackTrace.GetFrames();
		string Message;
		int sayi = 0;
		foreach(System.Diagnostics.StackFrame f in Frames)
		{
			sayi++;
			Message = "Sayı : " + sayi + " File : " + f.GetFileName() + " Metod : " + f.GetMethod().Name + " Line : "
				+ f.GetFileLineNumber() + " Col Number" + f.GetFileColumnNumber();
			WriteLog("Exception " + ex.Message + " Hata : " + Message);
		}
	}

	/// <summary>
	/// Convert.ToBoolean accepts "True" or "False" in any letter case; any other text gives false.
	/// </summary>
	public bool StrToBool(string str) 
	{
		try
		{
			return Convert.ToBoolean(str);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Parses as a double and rounds through the "##0" format, so "2.6" gives 3 in a culture whose
	/// decimal separator is '.'. Empty, unparsable or out-of-range text gives 0.
	/// </summary>
	public int StrToInt(string str) 
	{
		try
		{
			if(str == "") return 0;
			return Convert.ToInt32(StrToFloat(str).ToString("##0"));
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Sets a parameterless select on the adapter and lets SqlCommandBuilder generate the insert,
	/// update and delete commands from it. The update and delete commands need the select to return
	/// a key or unique column.
	/// </summary>
	public SqlDataAdapter CreateDataAdaptor(SqlDataAdapter daSource, string Selsql) 
	{
		SqlCommand CT = CreateCommand(Selsql, null);
		daSource.SelectCommand = CT;
		SqlCommandBuilder cd = new SqlCommandBuilder(daSource);
		daSource.InsertCommand = cd.GetInsertCommand();
		daSource.UpdateCommand = cd.GetUpdateCommand();
		daSource.DeleteCommand = cd.GetDeleteCommand();
		return daSource;
	}

	/// <summary>
	/// Maps Turkish letters to ASCII, each keeping its case.
	/// </summary>
	public string TurkceToEng(string SendText)
	{
		// Sql'de bir select ifadesi de türkçe karaktelerde sıkıntı oluyor.
		// Bu yüzden bu karakterlerle çalışmamız gerekiyor.
		SendText = SendText.Replace("İ", "I");
		SendText = SendText.Replace("Ş", "S");
		SendText = SendText.Replace("Ğ", "G");
		SendText = SendText.Replace("Ü", "U");
		SendText = SendText.Replace("Ç", "C");
		SendText = SendText.Replace("Ö", "O");
		SendText = SendText.Replace("ı", "i");
		SendText = SendText.Replace("ş", "s");
		SendText = SendText.Replace("ğ", "g");
		SendText = SendText.Replace("ü", "u");
		SendText = SendText.Replace("ç", "c");
		SendText = SendText.Replace("ö", "o");
		return SendText;
	}

	/// <summary>
	/// Closes the shared connection after filling; returns false when it could not connect.
	/// </summary>
	public bool BuildDataSet(string SQL, string tblname, DataSet dset)
	{
		// Connectdb replaces dbGlobal with a newly opened connection, and this method closes it
		// after filling, so later commands reconnect through CreateCommand.
		if(Connectdb())
		{
			SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter(SQL, dbGlobal);
			objSqlDataAdapter.Fill(dset, tblname);
			dbGlobal.Close();
			return true;
		}
		else return false;

	} 



	/// <summary>
	/// Adds '@' to the name unless it already contains one, and the type is inferred from the
	/// value. InsertTable and UpdateTable take column names from these parameter names, so the name
	/// must match a column.
	/// </summary>
	public void AddParams(ArrayList SqlParams, string ParameterName, object Value)
	{
		SqlParameter tParam = new SqlParameter();
		if(ParameterName.Contains("@"))
			tParam.ParameterName = ParameterName;
		else tParam.ParameterName = "@" + ParameterName;
		tParam.Value = Value;
		SqlParams.Add(tParam);
	}

	/// <summary>
	/// The name is used exactly as given, so it must already start with '@'. Only the name, value
	/// and size are set, and the type is inferred from the value.
	/// </summary>
	public void AddParameterValue(string ParameterName, object Value, ArrayList SqlParams)
	{
		AddParameterValue(ParameterName, Value, SqlDbType.VarChar, 50, SqlParams);
	}

	public void AddParameterValue(string ParameterName, object Value, int size, ArrayList SqlParams)
	{
		AddParameterValue(ParameterName, Value, SqlDbType.VarChar, size, SqlParams);
	}

	public void AddParameterValue(string ParameterName, object Value, SqlDbType dbType, int size, ArrayList SqlParams)
	{
		SqlParameter tParam = new SqlParameter();
		tParam.ParameterName = ParameterName;
		tParam.Value = Value;
		tParam.Size = size;
		SqlParams.Add(tParam);
	}

	/// <summary>
	/// Starts a transaction only when the connection is already open; otherwise nothing happens,
	/// and later commands run without one.
	/// </summary>
	public void BeginTransaction()
	{
		if(hasActiveConnection())
		{
			m_Transaction = dbGlobal.BeginTransaction();
			m_HasTransaction = true;
		}
	}

	/// <summary>
	/// Does nothing without an active transaction. The flag is cleared before Commit, so even if
	/// Commit throws, new commands no longer enlist the transaction.
	/// </summary>
	public void CommitTransaction()
	{
		if(m_HasTransaction)
		{
			m_HasTransaction = false;
			m_Transaction.Commit();
		}
	}

	public void RollBackTransaction()
	{
		if(m_HasTransaction)
		{
			m_HasTransaction = false;
			m_Transaction.Rollback();
		}
	}

	public SqlCommand CreateCommand(string sqlString, ArrayList SqlParams)
	{
		return CreateCommand(sqlString, CommandType.Text, SqlParams);
	}

	/// <summary>
	/// Reconnects when needed, sets a 500-second timeout, enlists the current transaction and
	/// copies the parameters. Parameters are added only when the SQL text contains '@', and each
	/// added SqlParameter then belongs to this command's collection.
	/// </summary>
	private SqlCommand CreateCommand(string sqlString, CommandType commandType, ArrayList SqlParams)
	{
		if(!hasActiveConnection()) Connectdb();
		SqlCommand objCommand = new SqlCommand();
		objCommand.CommandTimeout = 500;
		objCommand.CommandType = commandType;
		objCommand.Connection = dbGlobal;
		if(m_HasTransaction)
		{
			objCommand.Transaction = m_Transaction;
		}

		objCommand.CommandText = sqlString;
		objCommand.Parameters.Clear();
		if(sqlString.Contains("@"))
			if(SqlParams != null)
			{
				foreach(SqlParameter prm in SqlParams)
				{
					objCommand.Parameters.Add(prm);
				}
			}

		return objCommand;
	}

	/// <summary>
	/// Executes a non-query and returns "ok". On any failure it logs the SQL, rolls back the shared
	/// transaction when the command was enlisted in it, and throws a new Exception that carries
	/// only the message text.
	/// </summary>
	public string RunCommand(string sqlString, ArrayList SqlParams)
	{
		SqlCommand objCommand = new SqlCommand();
		objCommand.Parameters.Clear();
		try
		{
			objCommand = CreateCommand(sqlString, SqlParams);
			objCommand.ExecuteNonQuery();
			// Clearing releases the SqlParameter objects from this command's collection, so the
			// same objects can be added to another command. A parameter still held by one
			// collection cannot be added to a second.
			objCommand.Parameters.Clear();
			return "ok";
		}
		catch(SqlException dbError)
		{
			WriteLog("Run command hata Sql : " + dbError.Message + " SQL String : " + sqlString);
			if(objCommand.Transaction != null) RollBackTransaction();
			throw new Exception(dbError.Message);
		}
		catch(Exception E)
		{
			if(objCommand.Transaction != null) RollBackTransaction();
			WriteLog("Run command hata Sql : " + E.Message + " SQL String : " + sqlString);
			throw new Exception(E.Message);
		}

	}

	/// <summary>
	/// Reads a value from the Settings table of an XML file under ProgramPath. Exactly one row must
	/// have the given Key; no file, no match or several matches give an empty string. The key is
	/// placed between single quotes in the filter expression.
	/// </summary>
	public string XmlDegerAl(string xmlfile, string Key)
	{
		string result = string.Empty;
		DataSet vData = new DataSet();
		if(File.Exists(ProgramPath + "\\" + xmlfile))
		{
			vData.ReadXml(ProgramPath + "\\" + xmlfile);
		}
		else
		{
			vData.Tables.Add("Settings");
			vData.Tables[0].Columns.Add("Key", typeof(string));
			vData.Tables[0].Columns.Add("Value", typeof(string));
		}
		DataRow[] vDr = vData.Tables["Settings"].Select("Key = '" + Key + "'");
		if(vDr.Length == 1) result = vDr[0]["Value"].ToString();

		return result;
	}

	/// <summary>
	/// Updates the single row with this key or appends a new one, then rewrites the whole file.
	/// When several rows already share the key, yet another row is added.
	/// </summary>
	public void XmlDegerYaz(string xmlFile, string Key, string Value)
	{
		DataSet vData = new DataSet();
		if(File.Exists(ProgramPath + "\\" + xmlFile))
		{
			vData.ReadXml(ProgramPath + "\\" + xmlFile);
		}
		else
		{
			vData.Tables.Add("Settings");
			vData.Tables[0].Columns.Add("Key", typeof(string));
			vData.Tables[0].Columns.Add("Value", typeof(string));
		}
		DataRow[] vDr = vData.Tables[0].Select("Key = '" + Key + "'");
		if(vDr.Length == 1)
		{
			vDr[0]["Value"] = Value;
		}
		else
		{
			DataRow newdr = vData.Tables["Settings"].NewRow();
			newdr["Key"] = Key;
			newdr["Value"] = Value;
			vData.Tables["Settings"].Rows.Add(newdr);
		}
		vData.WriteXml(ProgramPath + "\\" + xmlFile);
	}

	public string UpdateTable(string tblname, ArrayList SqlParams, string VWhere)
	{
		try
		{
			string Vals = "";
			string valName = "";
			string fldName = "";
			for(int fCount = 0; fCount < SqlParams.Count; fCount++)
			{
				fldName = ((SqlParameter)SqlParams[fCount]).ParameterName;
				if(fldName.Contains("=")) 
				{
					valName = fldName.Substring(fldName.IndexOf("@"), fldName.Length - fldName.IndexOf("@"));
					fldName = fldName.Substring(0, fldName.IndexOf("@"));
					Vals = Vals + " " + fldName + valName;
					((SqlParameter)SqlParams[fCount]).ParameterName = valName;
				}
				else
				{
					valName = fldName;
					fldName = "=";
					Vals = Vals + " " + valName.Replace("@", "") + fldName + valName;
				}
				if(fCount < SqlParams.Count - 1) Vals = Vals + ",";

			}
			Vals = "UPDATE " + tblname + " SET " + Vals + " WHERE " + VWhere;
			return RunCommand(Vals, SqlParams);
		}
		catch(SqlException dbError)
		{
			WriteLog("UpdateTableSql : " + dbError.Message);
			throw new Exception(dbError.Message);
		}
		catch(Exception E)
		{

			WriteLog("UpdateTable : " + E.Message);
			throw new Exception(E.Message);
		}
                
	}

	public string InsertTable(string tblname, ArrayList SqlParams)
	{
		try
		{
			string Vals = "";
			string Fields = "";
			for(int fCount = 0; fCount < SqlParams.Count; fCount++)
			{
				Fields = Fields + ((SqlParameter)SqlParams[fCount]).ParameterName.Replace("@", "");
				Vals = Vals + ((SqlParameter)SqlParams[fCount]).ParameterName;
				if(fCount < SqlParams.Count - 1)
				{
					Fields = Fields + ",";
					Vals = Vals + ",";
				}

			}
			Fields = "(" + Fields + ")";
			Vals = "(" + Vals + ")";
			Vals = "INSERT " + tblname + " " + Fields + " VALUES " + Vals;
			return RunCommand(Vals, SqlParams);
		}
		catch(SqlException dbError)
		{
			WriteLog("InsertTableSql : " + dbError.Message);
			throw new Exception(dbError.Message);
		}
		catch(Exception E)
		{
			WriteLog("InsertTable : " + E.Message);
			throw new Exception(E.Message);
		}
	}
        

	/// <summary>
	/// Chooses the movement type and the side (debit or credit) for Total, given the source and the
	/// card kind (ACT, CASH, BANK, EXPREV or STOCK). It returns false and sets nothing when Total
	/// or VRoot is 0. Stock transfers return true without setting anything. Source 852 always
	/// credits Total with type 3562. MusteriCekGiris_503 and MusteriSenetGiris_511 use types 3514
	/// and 3533 and credit Total for ACT but debit it for CASH.
	/// </summary>
	public bool SetTransTypeDebitCredit(int VRoot, string KartName, ref int VTransType, ref double VDebit, ref double VCredit, double Total)
	{
		if(Total == 0 || VRoot == 0) return false;
		if(VRoot == RL.StokTransfer_304)
		{
			// stok transferinde giriş/çıkış burada belirlenmiyor
			return true;
		}
		else if(VRoot == 852)
		{
			VTransType = 3562;
			VDebit = 0;
			VCredit = Total;
			return true;
		}
		else if((VRoot == RL.MusteriCekGiris_503 || VRoot == RL.MusteriSenetGiris_511) && (KartName == "ACT" || KartName == "CASH"))
		{
			if(VRoot == RL.MusteriCekGiris_503) VTransType = 3514; else VTransType = 3533;
			if(KartName == "ACT")
			{
				VDebit = 0;
				VCredit = Total;
			}
			else
			{
				VDebit = Total;
				VCredit = 0;
			}
			return true;
		}
		else
		{
			// All other sources read <KartName>TRANSTYPE and <KartName>BA from ISLEMLER: "A"
			// credits Total, anything else debits it, and an empty BA returns false. The column
			// names are built from KartName, and a source with no ISLEMLER row throws on Rows[0].
			DataTable dtServer = GetDataTable("SELECT "+KartName+"TRANSTYPE, "+KartName+"BA FROM ISLEMLER WHERE KAYNAK = "+VRoot+"");
			VTransType = FieldToInt(dtServer.Rows[0][KartName+"TRANSTYPE"]);
			VDebit = 0;
			VCredit = 0;
			if(dtServer.Rows[0][KartName+"BA"].ToString() == "A") VCredit = Total;
			else VDebit = Total;
			return dtServer.Rows[0][KartName+"BA"].ToString() != "";
		}  

	}

	/// <summary>
	/// Loads the source document by type and id and posts it with BANKTOTAL when the table has that
	/// column, otherwise with TOTAL.
	/// </summary>
	public void BankaHareketOlustur(string VTableName, int VRoot, int VRootId)
	{
		dsTemp = GetDataTable("SELECT * FROM "+VTableName+" WHERE "+CompanyWhere()+ 
			" AND TRANSTYPE = "+VRoot+" AND RECEIPTID = "+VRootId);
		DataRow dr = dsTemp.Rows[0];
		double Total = FieldToFloat(dr["TOTAL"]);
		if(dsTemp.Columns.IndexOf("BANKTOTAL") > -1) Total = FieldToFloat(dr["BANKTOTAL"]);
		BankaHareketOlustur(dr, VRoot, Total); 
	}

	/// <summary>
	/// Skips zero totals, documents with STATUS 4, and sources for which SetTransTypeDebitCredit
	/// returns false. ItemNo follows the highest ITEMNO for the same bank and date; a MAX over no
	/// rows reads as 0, so the first item is 1. Foreign amounts are copied from the local debit and
	/// credit.
	/// </summary>
	public void BankaHareketOlustur(DataRow dr, int VRoot, double Total)
	{
		if(Total == 0) return;
		if(dr["STATUS"].ToString() == "4") return;
		BankTrans bs = new BankTrans();

		if(!SetTransTypeDebitCredit(VRoot, "BANK", ref bs.TransType, ref bs.Debit, ref bs.Credit, Total)) return;
		
		bs.BankId = FieldToInt(dr["BANKID"]);
		bs.TransDate = StrToDateTime(dr["TRANSDATE"].ToString());
		bs.ActId = FieldToInt(dr["ACTID"]);
		ArrayList ExecParams = new ArrayList();

		AddParams(ExecParams, "COMPANYID", Companyid);
		AddParams(ExecParams, "CPERIODID", Cperiodid);
		AddParams(ExecParams, "BANKID", bs.BankId);
		AddParams(ExecParams, "TRANSDATE", bs.TransDate);
		dsTemp = GetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO "+
			" FROM BANKTRANS WHERE COMPANYID = @COMPANYID " +
			" AND CPERIODID = @CPERIODID " +
			" AND BANKID = @BANKID AND TRANSDATE = @TRANSDATE", ExecParams);
		bs.ItemNo = FieldToInt(dsTemp.Rows[0]["ITEMNO"]) + 1;
		bs.Root = VRoot;
		bs.RootId = FieldToInt(dr["RECEIPTID"]);
		bs.RootReceiptNo = dr["RECEIPTNO"].ToString();                                    
		bs.RootReceiptItemNo = 1;
		bs.Description = dr["DESCRIPTION"].ToString();
		bs.CurrCode = dr["CURRCODE"].ToString();
		bs.CurrCodeTrans = bs.CurrCode;
		bs.CurrDate = StrToDateTime(dr["CURRDATE"].ToString());
		bs.CurrExc = StrToFloat(dr["CURREXC"].ToString());
		bs.CurrDebit = bs.Debit;
		bs.CurrCredit = bs.Credit;
		AddBankTrans(bs);
	}

	private void AddBankTrans(BankTrans BankTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "ACTID", BankTrans_.ActId);
		AddParams(SQLParams, "BANKID", BankTrans_.BankId);
		AddParams(SQLParams, "TRANSDATE", BankTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", BankTrans_.ItemNo);
		AddParams(SQLParams, "TRANSTYPE", BankTrans_.TransType);
		AddParams(SQLParams, "DESCRIPTION", BankTrans_.Description);
		AddParams(SQLParams, "ROOTRECEIPTNO", BankTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", BankTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "ROOT", BankTrans_.Root);
		AddParams(SQLParams, "ROOTID", BankTrans_.RootId);
		AddParams(SQLParams, "DEBIT", BankTrans_.Debit);
		AddParams(SQLParams, "CREDIT", BankTrans_.Credit);
		AddParams(SQLParams, "CURRDEBIT", BankTrans_.CurrDebit);
		AddParams(SQLParams, "CURRCREDIT", BankTrans_.CurrCredit);
		AddParams(SQLParams, "CURRCODE", BankTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", BankTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", BankTrans_.CurrDate);
		AddParams(SQLParams, "CURRCODETRANS", BankTrans_.CurrCodeTrans);
		InsertTable("BANKTRANS", SQLParams);
	}

	/// <summary>
	/// Posts a cash movement for one document, skipping documents with STATUS 4. When the table has
	/// CASHTOTAL, the amount is CASHTOTAL minus CASHRETURNTOTAL, so 100 paid with 20 returned posts
	/// 80; otherwise it is TOTAL. ItemNo follows the highest item number for that cash register and
	/// date.
	/// </summary>
	public void KasaHareketOlustur(string VTableName, int VRoot, int VRootId)
	{
		double Total = 0;
		dsTemp = GetDataTable("SELECT * FROM "+VTableName+" WHERE "+CompanyWhere()+" AND TRANSTYPE = "+VRoot+" AND RECEIPTID = "+VRootId);
		DataRow dr = dsTemp.Rows[0];
		if(dr["STATUS"].ToString() == "4") return;
		Total = FieldToFloat(dr["TOTAL"]);
		if(dsTemp.Columns.IndexOf("CASHTOTAL") > -1) Total = FieldToFloat(dr["CASHTOTAL"]) - FieldToFloat(dr["CASHRETURNTOTAL"]);
		CashTrans cs = new CashTrans();

		if(!SetTransTypeDebitCredit(VRoot, "CASH", ref cs.TransType, ref cs.Debit, ref cs.Credit, Total)) return;
		cs.CashId = StrToInt(dr["CASHID"].ToString());
		cs.TransDate = StrToDateTime(dr["TRANSDATE"].ToString());
		cs.ActId = StrToInt(dr["ACTID"].ToString());
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "CASHID", cs.CashId);
		AddParams(SQLParams, "TRANSDATE", cs.TransDate);
		dsTemp = GetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO "+
			" FROM CASHTRANS WHERE COMPANYID = @COMPANYID " +
			" AND CPERIODID = @CPERIODID " +
			" AND CASHID = @CASHID AND TRANSDATE = @TRANSDATE", SQLParams);
		cs.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
		cs.Root = VRoot;
		cs.RootId = VRootId;
		cs.RootReceiptNo = dr["RECEIPTNO"].ToString();
		cs.RootReceiptItemNo = 1;
		cs.Description = dr["DESCRIPTION"].ToString();
		cs.CurrCode = dr["CURRCODE"].ToString();
		cs.CurrCodeTrans = cs.CurrCode;
		cs.CurrDate = StrToDateTime(dr["CURRDATE"].ToString());
		cs.CurrExc = StrToFloat(dr["CURREXC"].ToString());
		cs.CurrDebit = cs.Debit;
		cs.CurrCredit = cs.Credit;
		AddCashTrans(cs);
	}

	private void AddCashTrans(CashTrans CashTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "CASHID", CashTrans_.CashId);
		AddParams(SQLParams, "ACTID", CashTrans_.ActId);
		AddParams(SQLParams, "BANKID", CashTrans_.BankId);
		AddParams(SQLParams, "TRANSDATE", CashTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", CashTrans_.ItemNo);
		AddParams(SQLParams, "TRANSTYPE", CashTrans_.TransType);
		AddParams(SQLParams, "DESCRIPTION", CashTrans_.Description);
		AddParams(SQLParams, "ROOTRECEIPTNO", CashTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", CashTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "ROOT", CashTrans_.Root);
		AddParams(SQLParams, "ROOTID", CashTrans_.RootId);
		AddParams(SQLParams, "DEBIT", CashTrans_.Debit);
		AddParams(SQLParams, "CREDIT", CashTrans_.Credit);
		AddParams(SQLParams, "CURRDEBIT", CashTrans_.CurrDebit);
		AddParams(SQLParams, "CURRCREDIT", CashTrans_.CurrCredit);
		AddParams(SQLParams, "CURRCODE", CashTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", CashTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", CashTrans_.CurrDate);
		AddParams(SQLParams, "CURRCODETRANS", CashTrans_.CurrCodeTrans);
		InsertTable("CASHTRANS", SQLParams);
	}

	/// <summary>
	/// Joins the document with its ITEM table to get EXPREVID and posts one expense movement with
	/// the header TOTAL, built from the first joined row only. Documents with STATUS 4 are skipped.
	/// </summary>
	public void GiderHareketOlustur(string VTableName, int VRoot, int VRootId)
	{
		double Total = 0;
		dsTemp = GetDataTable("SELECT A.*, B.EXPREVID FROM "+VTableName+" A, "+VTableName+"ITEM B " +
			" WHERE A.COMPANYID = B.COMPANYID AND A.CPERIODID = B.CPERIODID " +
			" AND A.RECEIPTID = B.RECEIPTID " +
			" AND A.COMPANYID = "+Companyid+" AND A.CPERIODID = "+Cperiodid+" AND A.TRANSTYPE = "+VRoot+" " +
			" AND A.RECEIPTID = "+VRootId);
		DataRow dr = dsTemp.Rows[0];
		if(dr["STATUS"].ToString() == "4") return;
		Total = FieldToFloat(dr["TOTAL"]);
		ExprevTrans ex = new ExprevTrans();

		if(!SetTransTypeDebitCredit(VRoot, "EXPREV", ref ex.TransType, ref ex.Debit, ref ex.Credit, Total))  return;

		ex.ExprevId = StrToInt(dr["EXPREVID"].ToString());
		ex.TransDate = StrToDateTime(dr["TRANSDATE"].ToString());
		ex.ActId = StrToInt(dr["ACTID"].ToString());
		ArrayList ExecParams = new ArrayList();

		AddParams(ExecParams, "COMPANYID", Companyid);
		AddParams(ExecParams, "CPERIODID", Cperiodid);
		AddParams(ExecParams, "EXPREVID", ex.ExprevId);
		AddParams(ExecParams, "TRANSDATE", ex.TransDate);
		dsTemp = GetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO "+
			" FROM EXPREVTRANS WHERE COMPANYID = @COMPANYID " +
			" AND CPERIODID = @CPERIODID " +
			" AND EXPREVID = @EXPREVID AND TRANSDATE = @TRANSDATE", ExecParams);

		ex.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
		ex.Root = VRoot;
		ex.RootId = VRootId;
		ex.RootReceiptNo = dr["RECEIPTNO"].ToString();
		ex.RootReceiptItemNo = 1;
		ex.Description = dr["DESCRIPTION"].ToString();
		ex.CurrCode = dr["CURRCODE"].ToString();
		ex.CurrCodeTrans = ex.CurrCode;
		ex.CurrDate = StrToDateTime(dr["CURRDATE"].ToString());
		ex.CurrExc = StrToFloat(dr["CURREXC"].ToString());
		ex.CurrDebit = ex.Debit;
		ex.CurrCredit = ex.Credit;

		AddExprevTrans(ex);
	}

	private void AddExprevTrans(ExprevTrans ExprevTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "CASHID", ExprevTrans_.CashId);
		AddParams(SQLParams, "ACTID", ExprevTrans_.ActId);
		AddParams(SQLParams, "EXPREVID", ExprevTrans_.ExprevId);
		AddParams(SQLParams, "TRANSDATE", ExprevTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", ExprevTrans_.ItemNo);
		AddParams(SQLParams, "TRANSTYPE", ExprevTrans_.TransType);
		AddParams(SQLParams, "DESCRIPTION", ExprevTrans_.Description);
		AddParams(SQLParams, "ROOTRECEIPTNO", ExprevTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", ExprevTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "ROOT", ExprevTrans_.Root);
		AddParams(SQLParams, "ROOTID", ExprevTrans_.RootId);
		AddParams(SQLParams, "DEBIT", ExprevTrans_.Debit);
		AddParams(SQLParams, "CREDIT", ExprevTrans_.Credit);
		AddParams(SQLParams, "CURRDEBIT", ExprevTrans_.CurrDebit);
		AddParams(SQLParams, "CURRCREDIT", ExprevTrans_.CurrCredit);
		AddParams(SQLParams, "CURRCODE", ExprevTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", ExprevTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", ExprevTrans_.CurrDate);
		AddParams(SQLParams, "CURRCODETRANS", ExprevTrans_.CurrCodeTrans);
		InsertTable("EXPREVTRANS", SQLParams);
	}

	private void AddCS(CS CS_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CASHID", CS_.CashId);
		AddParams(SQLParams, "ACTID", CS_.ActId);
		AddParams(SQLParams, "CSID", CS_.CSId);
		AddParams(SQLParams, "CSNO", CS_.CSNo);
		AddParams(SQLParams, "TRANSDATE", CS_.TransDate);
		AddParams(SQLParams, "ROOTRECEIPTNO", CS_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", CS_.RootReceiptItemNo);
		AddParams(SQLParams, "ROOT", CS_.Root);
		AddParams(SQLParams, "ROOTID", CS_.RootId);
		AddParams(SQLParams, "CURRCODE", CS_.CurrCode);
		AddParams(SQLParams, "CURREXC", CS_.CurrExc);
		AddParams(SQLParams, "CURRDATE", CS_.CurrDate);
		AddParams(SQLParams, "CURRCODETRANS", CS_.CurrCodeTrans);
		AddParams(SQLParams, "TOTAL", CS_.Total);
		AddParams(SQLParams, "CURRTOTAL", CS_.CurrTotal);
		AddParams(SQLParams, "DUEDATE", CS_.DueDate);
		AddParams(SQLParams, "DUEDAY", CS_.DueDay);
		AddParams(SQLParams, "DUEOPSDATE", CS_.DueopsDate);
		AddParams(SQLParams, "LASTPOSITION", CS_.LastPos);
		AddParams(SQLParams, "SELFENDORSE", CS_.Selfendorse);
		AddParams(SQLParams, "REVRISK", CS_.Revrisk);                    
		AddParams(SQLParams, "BANKNAME", CS_.BankName);
		AddParams(SQLParams, "BANKCHEQUENO", CS_.BankCheckno);
		AddParams(SQLParams, "CSTYPE", CS_.Cstype);
		AddParams(SQLParams, "STATUS", 2);
		InsertTable("CS", SQLParams);
	}

	private void AddCSTrans(CSTrans CSTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CASHID", CSTrans_.CashId);
		AddParams(SQLParams, "ACTID", CSTrans_.ActId);
		AddParams(SQLParams, "CSID", CSTrans_.CSId);
		AddParams(SQLParams, "TRANSDATE", CSTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", CSTrans_.ItemNo);
		AddParams(SQLParams, "ROOTRECEIPTNO", CSTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", CSTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "ROOT", CSTrans_.Root);
		AddParams(SQLParams, "ROOTID", CSTrans_.RootId);
		AddParams(SQLParams, "CURRCODE", CSTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", CSTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", CSTrans_.CurrDate);
		AddParams(SQLParams, "CURRCODETRANS", CSTrans_.CurrCodeTrans);
		AddParams(SQLParams, "TOTAL", CSTrans_.Total);
		AddParams(SQLParams, "CURRTOTAL", CSTrans_.CurrTotal);
		AddParams(SQLParams, "LASTPOSITION", CSTrans_.LastPos);
		InsertTable("CSTRANS", SQLParams);
	}

	/// <summary>
	/// Posts with the type chosen by SetTransTypeDebitCredit.
	/// </summary>
	public void CariHareketOlustur(DataRow dr, int VRoot, double Total)
	{
		CariHareketOlustur(dr, VRoot, Total, 0);
	}

	/// <summary>
	/// Posts an account movement from a document row, skipping rows whose STATUS column is 4. A
	/// positive VTransType replaces the chosen type. For source 852 the account comes from CARDID;
	/// for others it comes from ACTID, and the row's own TRANSTYPE becomes Root. Amounts are always
	/// in the system currency at rate 1, and the receipt number comes from RECEIPTNO, then
	/// DOCUMENTNO, then RECEIPTID.
	/// </summary>
	public void CariHareketOlustur(DataRow dr, int VRoot, double Total, int VTransType)
	{
		if(dr.Table.Columns.IndexOf("STATUS") > -1)
			if(dr["STATUS"].ToString() == "4") return;
		ActTrans ac = new ActTrans();

		if(!SetTransTypeDebitCredit(VRoot, "ACT", ref ac.TransType, ref ac.Debit, ref ac.Credit, Total)) return;
		if(VTransType > 0)
			ac.TransType = VTransType;
		if(VRoot == 852)
			ac.ActId = StrToInt(dr["CARDID"].ToString());
		else
			ac.ActId = StrToInt(dr["ACTID"].ToString());
		ac.TransDate = FieldToDateTime(dr["TRANSDATE"]);
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "ACTID", ac.ActId);
		AddParams(SQLParams, "TRANSDATE", ac.TransDate);
		dsTemp = GetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO "+
			" FROM ACTTRANS WHERE COMPANYID = @COMPANYID " +
			" AND CPERIODID = @CPERIODID " +
			" AND ACTID = @ACTID AND TRANSDATE = @TRANSDATE", SQLParams);
		ac.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
		ac.Description = dr["DESCRIPTION"].ToString();
		// An empty or non-numeric WebSaticiId gives employee id 0.
		ac.EmployeeId = StrToInt(WebSaticiId);
		ac.CurrCode = SystemDoviz;
		ac.CurrDate = GetDate();
		ac.CurrExc = 1;
		ac.DepotId = 0;
		if(dr.Table.Columns.IndexOf("DEPOTID") > -1) ac.DepotId = FieldToInt(dr["DEPOTID"]);
		ac.CurrDebit = ac.Debit;
		ac.CurrCredit = ac.Credit;
		ac.Root = FieldToInt(dr["TRANSTYPE"]);
		// 852 kaynaklı kayıtlarda kaynak olarak 852 yazılıyor
		if(VRoot == 852)
			ac.Root = VRoot;
		ac.RootId = FieldToInt(dr["RECEIPTID"]);
		ac.RootReceiptItemNo = 1;
		if(dr.Table.Columns.IndexOf("RECEIPTNO") > -1)
			ac.RootReceiptNo = dr["RECEIPTNO"].ToString(); 
		else if(dr.Table.Columns.IndexOf("DOCUMENTNO") > -1)
			ac.RootReceiptNo = dr["DOCUMENTNO"].ToString();
		else
			ac.RootReceiptNo = dr["RECEIPTID"].ToString();
		AddActTrans(ac);

	}

	private void AddActTrans(ActTrans ActTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "ACTID", ActTrans_.ActId);
		AddParams(SQLParams, "TRANSDATE", ActTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", ActTrans_.ItemNo);
		AddParams(SQLParams, "TRANSTYPE", ActTrans_.TransType);
		AddParams(SQLParams, "DESCRIPTION", ActTrans_.Description);
		AddParams(SQLParams, "EMPLOYEEID", ActTrans_.EmployeeId);
		AddParams(SQLParams, "ROOT", ActTrans_.Root);
		AddParams(SQLParams, "ROOTID", ActTrans_.RootId);
		AddParams(SQLParams, "ROOTRECEIPTNO", ActTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", ActTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "DEBIT", ActTrans_.Debit);
		AddParams(SQLParams, "CREDIT", ActTrans_.Credit);
		AddParams(SQLParams, "CURRDEBIT", ActTrans_.CurrDebit);
		AddParams(SQLParams, "CURRCREDIT", ActTrans_.CurrCredit);
		AddParams(SQLParams, "CURRCODE", ActTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", ActTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", ActTrans_.CurrDate);
		AddParams(SQLParams, "INSERTDATE", GetDateTime());
		InsertTable("ACTTRANS", SQLParams);
	}

	/// <summary>
	/// For source 852 the row is found by RECEIPTID alone and the amount is CREDIT plus DEBIT;
	/// other sources match TRANSTYPE too and use TOTAL. Nothing is posted when no row is found or
	/// the query fails.
	/// </summary>
	public void CariHareketOlustur(string VTableName, int VRoot, int VRootId)
	{
		if(VRoot == 852) 
			dsTemp = GetDataTable("SELECT * FROM "+VTableName+" WHERE "+CompanyWhere()
				+ " AND RECEIPTID = "+VRootId);
		else
			dsTemp = GetDataTable("SELECT * FROM "+VTableName+" WHERE "+CompanyWhere()
				+ " AND TRANSTYPE = "+VRoot+" AND RECEIPTID = "+VRootId);
		if(!KayıtVarmi(dsTemp)) return;
		DataRow dr = dsTemp.Rows[0];
		double Total = 0;
		if(VRoot == 852)
			Total = StrToFloat(dr["CREDIT"].ToString()) + StrToFloat(dr["DEBIT"].ToString());
		else
			Total = StrToFloat(dr["TOTAL"].ToString());
		CariHareketOlustur(dr, VRoot, Total);
	}

	/// <summary>
	/// Forces a full garbage collection and waits for pending finalizers. SuppressFinalize(this)
	/// only removes this object from finalization.
	/// </summary>
	public void HafizaTemizle()
	{
		try
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.SuppressFinalize(this);
		}
		catch
		{
			
		}
	}

	/// <summary>
	/// Appends a timestamped line to a log file under ProgramPath, opening and closing the file on
	/// every call. The timestamp is server-adjusted through GetDateTime while the connection is
	/// open, and local otherwise. Any failure is swallowed after closing the writer and resetting
	/// the guard.
	/// </summary>
	public void WriteLog(string msj)
	{
		try
		{
			if(inWriteLog) return;
			FileInfo fi = new FileInfo(ProgramPath + "BellavexEntegrasyon.log");

			if(!fi.Exists)
				WriteIniFile = fi.CreateText();
			else
				WriteIniFile = fi.AppendText();
			inWriteLog = true;
			if(dbGlobal != null)
			{
				if(dbGlobal.State == ConnectionState.Open)
					WriteIniFile.WriteLine(GetDateTime().ToString("dd.MM.yyyy HH:mm:ss") + " " + msj);
				else
					WriteIniFile.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + msj);
			}
			else
				WriteIniFile.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + msj);
			WriteIniFile.Flush();
			WriteIniFile.Close();
			inWriteLog = false;
			// ADO.NET raises these messages when a reader is still open on the connection or when
			// the connection is not open. Closing it and calling Connectdb gives later commands a
			// fresh connection.
			if(msj.Contains("There is already an open DataReader associated"))
			{
				dbGlobal.Close();
				Connectdb();
			}
			if(msj.Contains("ExecuteReader requires an open and available Connection."))
			{
				dbGlobal.Close();
				Connectdb();
			}
		}
		catch
		{
			if(WriteIniFile != null) WriteIniFile.Close();
			if(inWriteLog) inWriteLog = false;
		}
	}

	/// <summary>
	/// Appends a timestamped line to a fixed-path counter log in local time; every failure is
	/// ignored.
	/// </summary>
	public void WriteLogSayac(string msj)
	{
		try
		{
			FileInfo fi = new FileInfo(@"\Hard Disk\Tsay.log");
			if(!fi.Exists)
				WriteIniSay = fi.CreateText();
			else
				WriteIniSay = fi.AppendText();
			WriteIniSay.WriteLine(DateTime.Now.ToString() + " " + msj);
			WriteIniSay.Flush();
			WriteIniSay.Close();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Like GetDataTableForParams, but with no parameters, a chosen command type and no
	/// closed-connection check. If CreateCommand could not reconnect, SqlDataAdapter.Fill opens the
	/// closed connection for the fill and closes it afterwards. Query errors are logged and give
	/// null.
	/// </summary>
	public DataTable GetDataTableForCT(string sqlCommand, CommandType commandType)
	{
		// set up our objects
		DataSet objDataSet = new DataSet();
		SqlCommand objSqlCommand = CreateCommand(sqlCommand, commandType, null);
		try
		{
			SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter();
			objSqlDataAdapter.SelectCommand = objSqlCommand;
			objSqlDataAdapter.Fill(objDataSet);
			return objDataSet.Tables[0];
		}
		catch(SqlException dbError)
		{
			WriteLog("DataTable getirmede hata Sql : " + dbError.Message + " Sql Komut :" + sqlCommand);
			return null;
		}
		catch(StackOverflowException se)
		{
			WriteLog("Dataset getirmede hata StackOverflowException :  " + se.Message + " Sql Komut :" + sqlCommand);
			return null;

		}
		catch(Exception ex)
		{
			WriteLog("Dataset getirmede hata : " + ex.Message + " Sql Komut :" + sqlCommand);
			return null;
		}

	}

	/// <summary>
	/// Binds the combo to the tbl_tanimlar rows of the given tip, showing "kod-ad" and using id as
	/// the value. The union adds a first item with id −1, so any successful query has at least one
	/// row; the combo is left untouched only when the query fails.
	/// </summary>
	public void ComboDoldur(System.Windows.Forms.ComboBox cb, int TipId)
	{
		ArrayList SP_params = new ArrayList();
		AddParams(SP_params, "tip", TipId);
		DataTable SP_dtSource = GetDataTableForParams(@"select -1 id ,'Seçiniz' ad union all 
                                               SELECT id,(kod + '-' + ad) ad from tbl_tanimlar where tip=@tip", SP_params);

		if(KayıtVarmi(SP_dtSource))
		{
			cb.DataSource = SP_dtSource;
			cb.DisplayMember = "ad";
			cb.ValueMember = "id";

		}

	}

	public DataTable GetDataTableForCTParam(string sqlCommand, CommandType commandType, ArrayList SqlParams)
	{
		// set up our objects
		DataSet objDataSet = new DataSet();
		SqlCommand objSqlCommand = CreateCommand(sqlCommand, commandType, SqlParams);
		try
		{
			SqlDataAdapter objSqlDataAdapter = new SqlDataAdapter();
			objSqlDataAdapter.SelectCommand = objSqlCommand;
			objSqlDataAdapter.Fill(objDataSet);
			return objDataSet.Tables[0];
		}
		catch(SqlException dbError)
		{
			WriteLog("DataTable getirmede hata Sql : " + dbError.Message + " Sql Komut :" + sqlCommand);
			return null;
		}
		catch(StackOverflowException se)
		{
			WriteLog("Dataset getirmede hata StackOverflowException :  " + se.Message + " Sql Komut :" + sqlCommand);
			return null;

		}
		catch(Exception ex)
		{
			WriteLog("Dataset getirmede hata : " + ex.Message + " Sql Komut :" + sqlCommand);
			return null;
		}

	}

	/// <summary>
	/// Seconds since midnight: 01:02:03 gives 3723.
	/// </summary>
	public int TimeToInt(DateTime TarihSaat)
	{
		DateTime dt = new DateTime(TarihSaat.Year, TarihSaat.Month, TarihSaat.Day);
		TimeSpan tspan = TarihSaat - dt;
		return (int)tspan.TotalSeconds;
	}

	/// <summary>
	/// Day number that gives 01.01.1900 the value 2, the same numbering as OLE Automation dates; 2
	/// January 1900 gives 3. The time of day is ignored.
	/// </summary>
	public int DateTimeToInt(DateTime theDate)
	{
		return (theDate.Date - (new DateTime(1900, 1, 1))).Days + 2;
	}

	/// <summary>
	/// Inverse of DateTimeToInt: 2 gives 01.01.1900.
	/// </summary>
	public DateTime IntToDateTime(int intDate)
	{
		return new DateTime(1900, 1, 1).AddDays(intDate - 2);
	}

	public DataTable GetDataTableForTarih(string sqlCommand)
	{
		return GetDataTableForCT(sqlCommand, CommandType.Text);
	}

    public DataTable GetDataTable(string sqlCommand)
	{
		return GetDataTableForCT(sqlCommand, CommandType.Text);
	}

	/// <summary>
	/// Win32 call that stops drawing of one window until it is called again with IntPtr.Zero, as
	/// UnLockScreen does; only one window can be locked at a time.
	/// </summary>
	[DllImport("user32.dll")]
	private static extern bool LockWindowUpdate(IntPtr hWndLock);

	public void LockScreen(IntPtr mhandle)
	{
		LockWindowUpdate(mhandle);
	}

	public void UnLockScreen()
	{
		LockWindowUpdate(IntPtr.Zero);
	}

	public DataTable GetDataTableParam(string sqlCommand, ArrayList SqlParams)
	{
		return GetDataTableForCTParam(sqlCommand, CommandType.Text, SqlParams);
	}

	/// <summary>
	/// Returns the first column of the first row, or null when the query returns no rows; errors
	/// propagate to the caller.
	/// </summary>
	public object GetScalarValue(string sqlString)
	{
		SqlCommand objCommand = CreateCommand(sqlString, null);
		return objCommand.ExecuteScalar();
	}

	/// <summary>
	/// True only for an open connection, in which case MirroraGec is cleared. For an existing
	/// closed connection, MirroraGec is set when the old connection string does not contain
	/// MirrorServer, so the next Connectdb alternates between the main and the mirror server. With
	/// MirrorServer empty, Contains is always true and the mirror is never chosen.
	/// </summary>
	private bool hasActiveConnection()
	{
		if(dbGlobal != null && dbGlobal.State == ConnectionState.Open)
		{
			MirroraGec = false;
			return true;
		}
		else if(dbGlobal == null)
		{
			return false;
		}
		else
		{
			if(dbGlobal.ConnectionString == "") MirroraGec = false;
			else
			{

				if(dbGlobal.ConnectionString.Contains(MirrorServer)) MirroraGec = false;
				else MirroraGec = true;
			}
			return false;
		}
	}

	public void CloseConnection() 
	{
		if(hasActiveConnection()) {
			dbGlobal.Close();
		}

	}

	/// <summary>
	/// Asks the database procedure GETTABLEMAXVALUE for the id through an output parameter. Errors
	/// are logged and thrown again.
	/// </summary>
	public int GetTableMaxValue_(string tblname, string fieldname)
	{
		try
		{
			// The procedure's output parameter is returned through a final SELECT so that it can
			// be read as a one-row table.
			string Sql = "DECLARE @ID INT " + "\n" +
				" EXEC DBO.GETTABLEMAXVALUE @TBLNAME, @FIELDNAME, @ID OUTPUT " + "\n" +
				" SELECT @ID ID ";
			ArrayList SQLParams = new ArrayList();
			AddParams(SQLParams, "TBLNAME", tblname ?? "");
			AddParams(SQLParams, "FIELDNAME", fieldname ?? "");
			using(DataTable dt = GetDataTableParam(Sql, SQLParams))
			{
				return StrToInt(dt.Rows[0]["ID"].ToString());
			}
		}
		catch(SqlException dbError)
		{
			WriteLog("GetTableMaxValue Sql : " + dbError.Message);
			throw new Exception(dbError.Message);
		}
		catch(Exception E)
		{
			WriteLog("GetTableMaxValue: " + E.Message);
			throw new Exception(E.Message);
		}
	}

	/// <summary>
	/// Counter stored in FIELDMAXVALUE plus one, or −1 when no counter row exists or the lookup
	/// fails.
	/// </summary>
	public int GetNextMaxValue(string tblname, string fieldname)
	{
		try
		{
			int nextvalue = 0;
			ArrayList SQLParams = new ArrayList();
			AddParams(SQLParams, "TABLENAME", tblname ?? "");
			AddParams(SQLParams, "FIELDNAME", fieldname ?? "");
			DataTable VData = GetDataTableParam("SELECT * FROM FIELDMAXVALUE WHERE TABLENAME = @TABLENAME AND FIELDNAME = @FIELDNAME", SQLParams);
			if(VData.Rows.Count == 0) nextvalue = -1;
				else nextvalue = StrToInt(VData.Rows[0]["MAXVALUE"].ToString()) + 1;
			return nextvalue; 
		}
		catch(SqlException dbError)
		{
			WriteLog("GetTableMaxValue Sql : " + dbError.Message);
		}
		catch(Exception E)
		{
			WriteLog("GetTableMaxValue: " + E.Message);
		}
		return -1;
	}

	/// <summary>
	/// The next id is the larger of MAX(field)+1 and the counter kept in FIELDMAXVALUE, and the
	/// counter is then updated or created. STOCKTRANS ids come only from MAX+1 and never touch the
	/// counter. Errors are logged and thrown again.
	/// </summary>
	public int GetTableMaxValue(string tblname, string fieldname, string WhereString)
	{
		try
		{
			int nextvalue = 0;
			int Vfieldvalue = 0;
			DataTable ds_maxvalue;
			string SqlStr;
			if(WhereString == "")
					SqlStr = "SELECT ISNULL(MAX(" + fieldname + "),0) MaxField " +
						" FROM " + tblname;
			else 
				SqlStr = "SELECT ISNULL(MAX(" + fieldname + "),0) MaxField " +
						" FROM " + tblname + " " +
					" WHERE " + WhereString;
			ds_maxvalue = GetDataTable(SqlStr);
			// An empty table gives MAX 0 through ISNULL, so numbering starts at 1.
			if(ds_maxvalue.Rows[0]["MaxField"].ToString() == "0")
				nextvalue = 1;
			else
				nextvalue = StrToInt(ds_maxvalue.Rows[0]["MaxField"].ToString()) + 1;
			Vfieldvalue = GetNextMaxValue(tblname, fieldname);
			// For STOCKTRANS the value comes from MAX + 1 alone, and FIELDMAXVALUE is neither
			// updated nor created.
			if(tblname != "STOCKTRANS")
			{
				// Vfieldvalue is already the stored counter plus one, so when it is ahead the
				// result is counter + 2. With MAX 10 and counter 15, MAX gives 11, the counter
				// gives 16, and 17 is returned and stored.
				if(Vfieldvalue > nextvalue) nextvalue = Vfieldvalue + 1;
				// A positive Vfieldvalue means a counter row exists and is updated; −1 means none
				// was found, so a row is inserted.
				if(Vfieldvalue > 0)
				{
					ArrayList UpdParams = new ArrayList();
					AddParams(UpdParams, "MAXVALUE", nextvalue);
					AddParams(UpdParams, "TABLENAME", tblname);
					AddParams(UpdParams, "FIELDNAME", fieldname);
					RunCommand("UPDATE FIELDMAXVALUE SET MAXVALUE = @MAXVALUE WHERE TABLENAME = @TABLENAME AND FIELDNAME = @FIELDNAME", UpdParams);
				}
				else
				{
					ArrayList SQLParams = new ArrayList();
					AddParameterValue("@MAXVALUE", nextvalue, SqlDbType.Int, 8, SQLParams);
					AddParameterValue("@tblname", tblname, SQLParams);
					AddParameterValue("@fieldname", fieldname, SQLParams);
					RunCommand("INSERT INTO FIELDMAXVALUE (TABLENAME,FIELDNAME,MAXVALUE) VALUES(@tblname,@fieldname,@MAXVALUE)", SQLParams);
				
				}
			}
			return nextvalue;
		}
		catch(SqlException dbError)
		{
			WriteLog("GetTableMaxValue Sql : " + dbError.Message);
			throw new Exception(dbError.Message);
		}
		catch(Exception E)
		{
			WriteLog("GetTableMaxValue: " + E.Message);
			throw new Exception(E.Message);
		}
	}

	/// <summary>
	/// Next text number in a field. It takes the greatest value among those of maximum length
	/// (inside WhereString when given), splits off the trailing digits, increments them and keeps
	/// the prefix. "FT000099" gives prefix "FT0000" and digits "99", which become 100. Because the
	/// digits grew by one and the prefix ends in '0', one zero is dropped, giving "FT000100". An
	/// empty table yields "00000001", and errors return an empty string.
	/// </summary>
	public string GetTableMaxNo(string tblname, string fieldname, string WhereString)
	{
		try
		{
			DataTable ds_maxvalue;
			string SqlStr, fieldvalue, NewVal = "", sonkisim = "", fislef;
			string fisright = "";
			int i;
			if(WhereString == "")
			{
				SqlStr = "SELECT ISNULL(MAX(" + fieldname + "),'') MAXFIELD " +
						" FROM " + tblname + " (NOLOCK) "; 
				SqlStr = SqlStr + " WHERE LEN(" + fieldname + ") = (SELECT MAX(LEN(" + fieldname + ")) FROM " + tblname + " (NOLOCK) )";
			} 
			else
			{
				SqlStr = "SELECT ISNULL(MAX(" + fieldname + "),'') MAXFIELD " +
						" FROM " + tblname + " (NOLOCK) WHERE " + WhereString;
				SqlStr = SqlStr + " AND LEN(" + fieldname + ") = (SELECT MAX(LEN(" + fieldname + ")) FROM " + tblname + " (NOLOCK) WHERE " + WhereString + ")";
			}
			ds_maxvalue = GetDataTable(SqlStr);
			if(ds_maxvalue.Rows.Count > 0)
			{
				fieldvalue = ds_maxvalue.Rows[0]["MAXFIELD"].ToString();
				for(i = fieldvalue.Length; i>0; i--)
				{
					// A '0' counts as a digit only in the last position, so the scan stops at the
					// first inner zero. "A109" gives prefix "A10" and digits "9"; 9 + 1 = 10 is
					// one digit longer, so a zero is dropped and the result is "A110".
					if(fieldvalue[i-1].ToString() == "1"|fieldvalue[i-1].ToString() == "2"|fieldvalue[i-1].ToString() == "3"|fieldvalue[i-1].ToString() == "4"
						|fieldvalue[i-1].ToString() == "5"|fieldvalue[i-1].ToString() == "6"|fieldvalue[i-1].ToString() == "7"|fieldvalue[i-1].ToString() == "8"
						|fieldvalue[i-1].ToString() == "9"|fieldvalue.Length == i&fieldvalue[i-1].ToString() == "0")
					{
						NewVal = fieldvalue[i-1].ToString() + NewVal;
					} else
					{
						break;
					}
				}
				fislef = fieldvalue.Substring(0, i);
				if(NewVal != "") fisright = Convert.ToString(StrToInt(NewVal) + 1);
				if(fislef != "")
				{
					if(fisright.Length > NewVal.Length)
						if(fislef[fislef.Length-1] == '0')
							fislef = fislef.Substring(0, fislef.Length-1);
				}

				sonkisim = fislef + fisright;
			}
			else sonkisim = "";
			if(sonkisim == "")
			{
				sonkisim = "00000001";
			}
			return sonkisim;
		}
		catch(SqlException dbError)
		{
			WriteLog("GetTableMaxNo Sql : " + dbError.Message);
		}
		catch(Exception E)
		{
			WriteLog("GetTableMaxNo: " + E.Message);
		}
		return "";
	}

	/// <summary>
	/// Server-adjusted date with the time removed, by parsing its short date text.
	/// </summary>
	public DateTime GetDate()
	{
		DateTime vGetDt = GetDateTime();
		try
		{
			vGetDt = Convert.ToDateTime(vGetDt.ToShortDateString());
		}
		catch
		{

		}
		return vGetDt;
	}

	/// <summary>
	/// Local clock plus ServerSnFarki, truncated to whole seconds and remembered in LastTime. It
	/// resyncs with the server when the adjusted time falls in a different day or hour than the
	/// local clock, or when it is more than 10 seconds from the last value returned. Calls made
	/// more than 10 seconds apart therefore query the server as well.
	/// </summary>
	public DateTime GetDateTime()
	{
		DateTime dtGetDate = DateTime.Now.AddSeconds(ServerSnFarki);
		DateTime lastDateTime = DateTime.Now;
		if(ServerZamanAldi)
			if(dtGetDate.Year != lastDateTime.Year | dtGetDate.Month != lastDateTime.Month | dtGetDate.Day != lastDateTime.Day | dtGetDate.Hour != DateTime.Now.Hour)
			{
				SetServerSnFarki();
				SetServerSnFarki();
				dtGetDate = lastDateTime.AddSeconds(ServerSnFarki);
			}
		if(dtGetDate < LastTime.AddSeconds(-10))
		{
			SetServerSnFarki();
		}
		if(dtGetDate > LastTime.AddSeconds(10))
		{
			SetServerSnFarki();
		}
		// Rebuilding from text drops the milliseconds. If the text cannot be parsed back,
		// StrToDateTime returns DateTime.MinValue.
		dtGetDate = StrToDateTime(dtGetDate.ToShortDateString() + " " + dtGetDate.Hour + ":" + dtGetDate.Minute + ":" + dtGetDate.Second);
		LastTime = dtGetDate;
		return dtGetDate;
	}

	/// <summary>
	/// Same as GetDateTime but keeps the milliseconds and logs every jump of more than 10 seconds
	/// before resyncing.
	/// </summary>
	public DateTime GetDateTimeMs()
	{
		DateTime dtGetDate = DateTime.Now.AddSeconds(ServerSnFarki);
		DateTime lastDateTime = DateTime.Now;
		if(ServerZamanAldi)
			if(dtGetDate.Year != lastDateTime.Year | dtGetDate.Month != lastDateTime.Month | dtGetDate.Day != lastDateTime.Day | dtGetDate.Hour != DateTime.Now.Hour)
			{
				SetServerSnFarki();
				SetServerSnFarki();
				dtGetDate = lastDateTime.AddSeconds(ServerSnFarki);
			}
		if(dtGetDate < LastTime.AddSeconds(-10))
		{
			WriteLog("En Son zamandan küçük zaman alındı. Eski Zaman : " + LastTime.ToString() + " Yeni Zaman " + dtGetDate.ToString());
			SetServerSnFarki();
		}
		if(dtGetDate > LastTime.AddSeconds(10))
		{
			WriteLog("En Son zamandan büyük zaman alındı. Eski Zaman : " + LastTime.ToString() + " Yeni Zaman " + dtGetDate.ToString());
			SetServerSnFarki();
		}

		LastTime = dtGetDate;
		return dtGetDate;
	}

	/// <summary>
	/// Current server time read directly with GETDATE(); when the query fails, it falls back to the
	/// adjusted local time.
	/// </summary>
	public DateTime GetRealSrvDate()
	{
		try
		{
			DataTable tarihdt = GetDataTableForTarih("SELECT GETDATE() TARIH");
			return Convert.ToDateTime(tarihdt.Rows[0]["TARIH"]);
		}
		catch
		{
			return GetDateTime();
		}
	}

	/// <summary>
	/// Offset = server GETDATE() minus local now, in seconds; a server at 10:00:05 and a local
	/// clock at 10:00:00 give +5. A server year of 2009 or earlier leaves the offset unchanged and
	/// marks the sync as failed. A failed query, whose null table throws here, resets the offset to
	/// 0.
	/// </summary>
	public void SetServerSnFarki()
	{
		try
		{
			DataTable tarihdt = GetDataTableForTarih("SELECT GETDATE() TARIH");
			DateTime vTarih = Convert.ToDateTime(tarihdt.Rows[0]["TARIH"]);
			if(vTarih.Year > 2009)
			{
				ServerSnFarki = (vTarih - DateTime.Now).TotalSeconds;
				ServerZaman = vTarih;
				ServerZamanAldi = true;
			}
			else
				ServerZamanAldi = false;
		}
		catch
		{
			ServerZamanAldi = false;
			ServerSnFarki = 0;
			ServerZaman = DateTime.Now;
		}
	}

	/// <summary>
	/// Replaces DBNull cells of drSend with 0 for numeric columns and "" for string columns, taking
	/// the columns and their types from tblname through a query that returns no rows. Other types,
	/// such as DateTime, stay DBNull. drSend must contain every column of the table.
	/// </summary>
	public void DataRowVarSayilanDegerAt(DataRow drSend, string tblname)
	{
		DataTable dtSource = GetDataTable("SELECT * FROM " + tblname + " WHERE 0 = 1");
		for(int i = 0; i <= dtSource.Columns.Count - 1; i++)
		{
			string FieldName = dtSource.Columns[i].ColumnName;
			if(drSend[FieldName].GetType().Name == "DBNull")
			{
				if(dtSource.Columns[i].DataType.Name == "Int32") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "Int16") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "short") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "int") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "Int64") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "float") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "Double") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "Decimal") drSend[FieldName] = 0;
				if(dtSource.Columns[i].DataType.Name == "String") drSend[FieldName] = "";
			}
		}
	}

	/// <summary>
	/// Whether an object named DosyaAdi has a column named AlanAdi, checked in the system catalog
	/// views sysobjects and syscolumns.
	/// </summary>
	public bool AlanVarmi(string DosyaAdi, string AlanAdi)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "DOSYAADI", DosyaAdi ?? "");
		AddParams(SQLParams, "ALANADI", AlanAdi ?? "");
		DataTable dt = GetDataTableParam("SELECT * " +
			" FROM sysobjects o INNER JOIN syscolumns c on c.id = o.id " +
			" WHERE o.name = @DOSYAADI AND c.name = @ALANADI", SQLParams);
		if(dt.Rows.Count > 0)
		{
			dt.Dispose();
			return true;
		}
		else
		{
			dt.Dispose();
			return false;
		}
	}

	/// <summary>
	/// Adds a default parameter, 0 or "", for every numeric or string column of tblName not already
	/// in VarParam, so that an InsertTable call supplies those columns too. Names are compared
	/// case-sensitively as "@" plus the column name.
	/// </summary>
	public void ParamVarsayilanDegerAt(ArrayList VarParam, string tblName)
	{
		DataTable tmpData = GetDataTable("SELECT * FROM " + tblName + " WHERE 0 = 1");
		for(int i = 0; i <= tmpData.Columns.Count - 1; i++)
		{
			bool Varmi = false;
			string tmpVal = "";
			string FieldName = tmpData.Columns[i].ColumnName;
			for(int idx = 0; idx < VarParam.Count; idx++)
			{   
				tmpVal = ((SqlParameter)VarParam[idx]).ParameterName;
				if(tmpVal == "@" + FieldName) Varmi = true;
			}
			if(!Varmi)
			{
				if(tmpData.Columns[i].DataType.Name == "Int32") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "Int16") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "short") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "int") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "Int64") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "float") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "Double") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "Decimal") AddParams(VarParam, FieldName, 0);
				if(tmpData.Columns[i].DataType.Name == "String") AddParams(VarParam, FieldName, "");
			}
		}
	}

	/// <summary>
	/// Builds typed parameters from one row: integer columns through StrToInt, floating ones
	/// through StrToFloat, decimals, strings and booleans. DateTime columns are added only when the
	/// year is after 2000, so empty or early dates are left out of a later InsertTable or
	/// UpdateTable. Columns of any other type are skipped.
	/// </summary>
	public ArrayList DataTableToArrayList(DataTable SendData, string TblName, int RowNo)
	{
		ArrayList VReturn = new ArrayList();
		for(int i = 0; i <= SendData.Columns.Count - 1; i++)
		{
			if(SendData.Columns[i].DataType.Name == "Int32") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToInt(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "Int16") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToInt(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "short") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToInt(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "int") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToInt(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "Int64") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToInt(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "float") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToFloat(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "Double") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToFloat(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "Decimal") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToDecimal(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "String") AddParams(VReturn, SendData.Columns[i].ColumnName, SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString());
			if(SendData.Columns[i].DataType.Name == "Boolean") AddParams(VReturn, SendData.Columns[i].ColumnName, StrToBool(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
			if(SendData.Columns[i].DataType.Name == "DateTime")
				if(StrToDateTime(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()).Year > 2000)
					AddParams(VReturn, SendData.Columns[i].ColumnName, StrToDateTime(SendData.Rows[RowNo][SendData.Columns[i].ColumnName].ToString()));
		}
		return VReturn;
	}

	/// <summary>
	/// Left-pads to Adet characters: ("7", "0", 3) gives "007". A value already that long comes
	/// back unchanged, and a multi-character pad string is added whole at each step.
	/// </summary>
	public string BasaKarakterEkle(string Deger, string EklenecekChar, int Adet)
	{
		int varAdet = Adet - Deger.Length;
		for(int idx = 1; idx < varAdet + 1; idx++)
		{
			Deger = EklenecekChar + Deger;
		}
		return Deger;
	}

	/// <summary>
	/// Left-pads with zeros to Adet characters: ("42", 5) gives "00042".
	/// </summary>
	public string BasaSifirEkle(string Sayi, int Adet)
	{
		int varAdet = Adet - Sayi.Length;
		for(int idx = 1; idx < varAdet + 1; idx++)
		{
			Sayi = "0" + Sayi;
		}
		return Sayi;
	}

	/// <summary>
	/// Posts stock movements for one item line of a document. The entry or exit direction comes
	/// from ISLEMLER.GIRISMI, except for transfers, which use the Giris argument. The master table
	/// comes from TRANSROOT, and its item table has the same name with ITEM appended. Lines of
	/// documents with STATUS 4 are not posted.
	/// </summary>
	public void StokHareketOlustur(int VRoot, int VRootId, int VRootItemNo, Boolean Giris)
	{
		if(VRoot == RL.SatisSiparis_103 || VRoot == RL.SatinalmaSip_203) return; //Sipariş girerken stok hareketi eklenmemeli
		string VTableName, VItemTableName, VCaseItem;
		if(VRoot != RL.StokTransfer_304)
		{
			DataTable dtT = GetDataTable("SELECT GIRISMI FROM ISLEMLER WHERE KAYNAK = "+VRoot);
			Giris = FieldToBoolean(dtT.Rows[0]["GIRISMI"]);
		}
		VCaseItem = "";
		dsTemp = GetDataTable("SELECT MASTERTABLE FROM TRANSROOT WHERE ROOT = "+ VRoot);
		VTableName = dsTemp.Rows[0]["MASTERTABLE"].ToString();
		VItemTableName = VTableName+"ITEM";
		if(VRoot == RL.StokTransfer_304) VCaseItem = ", B.DEPOTIDENTRY, B.DEPOTIDEXIT";
		else VCaseItem = ", B.VAT, B.VATTOTAL, B.DEPOTID, B.NETPRICE";
		dsTemp = GetDataTable(@"SELECT A.TRANSDATE, A.RECEIPTID, A.RECEIPTNO, A.ACTID, B.STOCKID, B.QUANTITY, B.TOTAL, B.DESCRIPTION, A.EMPLOYEEID, B.PRICE, A.STATUS "+VCaseItem+" " +
			"FROM "+VTableName+" A, "+VItemTableName+" B " +
			" WHERE A.COMPANYID = B.COMPANYID " +
			" AND A.CPERIODID = B.CPERIODID " +
			" AND A.RECEIPTID = B.RECEIPTID " +
			" AND A.COMPANYID = "+Companyid+" AND A.CPERIODID = "+Cperiodid+" AND A.TRANSTYPE = "+VRoot+" " +
			" AND A.RECEIPTID = "+VRootId+" AND B.ITEMNO = "+VRootItemNo+"");
		StockTrans st = new StockTrans();

		// Total −1 is passed only so that the zero-total guard does not stop the call; the debit
		// and credit it sets are reset before each insert.
		if(!SetTransTypeDebitCredit(VRoot, "STOCK", ref st.TransType, ref st.Debit, ref st.Credit, -1)) return;
		for(int i = 0; i <= dsTemp.Rows.Count - 1; i++)
		{
			if(dsTemp.Rows[i]["STATUS"].ToString() == "4") return;
			DataRow dr  = dsTemp.Rows[i];
			st.StockId = StrToInt(dr["STOCKID"].ToString());
			st.ActId = StrToInt(dr["ACTID"].ToString());
			st.TransDate = FieldToDateTime(dr["TRANSDATE"]);
			ArrayList SQLParams = new ArrayList();
			AddParams(SQLParams, "COMPANYID", Companyid);
			AddParams(SQLParams, "CPERIODID", Cperiodid);
			AddParams(SQLParams, "STOCKID", st.StockId);
			AddParams(SQLParams, "TRANSDATE", st.TransDate);
			dsTemp = GetDataTableForParams("SELECT MAX(ITEMNO) ITEMNO "+
				" FROM STOCKTRANS WHERE COMPANYID = @COMPANYID " +
				" AND CPERIODID = @CPERIODID " +
				" AND STOCKID = @STOCKID AND TRANSDATE = @TRANSDATE", SQLParams);
			st.ItemNo = StrToInt(dsTemp.Rows[0]["ITEMNO"].ToString()) + 1;
			st.Debit = 0;
			st.Credit = 0;
			st.QEntry = 0;
			st.QExit = 0;
			st.Description = dr["DESCRIPTION"].ToString();
			st.EmployeeId = StrToInt(dr["EMPLOYEEID"].ToString());
			st.Root = VRoot;
			st.RootId = StrToInt(dr["RECEIPTID"].ToString());
			st.RootReceiptNo = dr["RECEIPTNO"].ToString();
			st.RootReceiptItemNo = VRootItemNo;
			// Transfers write the entry depot with type 3549 or the exit depot with type 3550,
			// depending on Giris; other sources use the line's DEPOTID and the type from ISLEMLER.
			if(VRoot == RL.StokTransfer_304 & Giris)
			{
				st.DepotId = StrToInt(dr["DEPOTIDENTRY"].ToString());
				st.TransType = 3549;
			}
			else if(VRoot == RL.StokTransfer_304 & !Giris)
			{
				st.DepotId = StrToInt(dr["DEPOTIDEXIT"].ToString());
				st.TransType = 3550;
			}
			else st.DepotId = StrToInt(dr["DEPOTID"].ToString());
			// Transfers are valued at PRICE and other sources at NETPRICE, so 4 units at a
			// NETPRICE of 2.5 give a Total of 10. The currency is always the system currency at
			// rate 1.
			if(VRoot == RL.StokTransfer_304) st.Price = StrToFloat(dr["PRICE"].ToString());
			else st.Price = StrToFloat(dr["NETPRICE"].ToString());
			st.Total = st.Price*StrToFloat(dr["QUANTITY"].ToString());
			st.CurrPrice = st.Price;
			st.CurrCode = SystemDoviz;
			st.CurrExc = 1;
			st.CurrDate = GetDate();
			st.Vat = 0;
			st.VatTotal = 0;
			if(dr.Table.Columns.IndexOf("VAT") > -1) st.Vat = FieldToFloat(dr["VAT"]);
			if(dr.Table.Columns.IndexOf("VATTOTAL") > -1) st.VatTotal = FieldToFloat(dr["VATTOTAL"]);
			st.CurrDate = GetDate();
			st.StockLotsId = 0;
			st.QEntry = 0;
			st.Debit = 0;
			st.QExit = 0;
			st.Credit = 0;
			if(Giris)
			{
				st.QEntry = StrToFloat(dr["QUANTITY"].ToString());
				st.Debit = st.QEntry * st.Price;
			}
			else
			{
				st.QExit = StrToFloat(dr["QUANTITY"].ToString());
				st.Credit = st.QExit * st.Price;
			}
			st.CurrTotal = st.Debit + st.Credit;

			// Lot hareketleri varsa her lot için ayrı stok hareketi yazılıyor
			DataTable dtLots = GetDataTable("SELECT STOCKLOTSID, QUANTITY FROM STOCKLOTSTRANS WHERE " + CompanyWhere() +
				" AND ROOT = " + VRoot + " AND ROOTID = " + VRootId + " AND STOCKID = " + dr["STOCKID"].ToString());
			// Each lot row overwrites the quantity and amount fields of the same StockTrans, and
			// ItemNo goes up by one per inserted lot. dr now points at the lot row, but the line
			// fields were copied before this.
			for(int l = 0; l < dtLots.Rows.Count; l++)
			{
				dr = dtLots.Rows[l];
				st.StockLotsId = StrToInt(dr["STOCKLOTSID"].ToString());
				if(Giris)
				{
					st.QEntry = StrToFloat(dr["QUANTITY"].ToString());
					st.Debit = st.QEntry * st.Price;
				}
				else
				{
					st.QExit = StrToFloat(dr["QUANTITY"].ToString());
					st.Credit = st.QExit * st.Price;
				}
				st.CurrTotal = st.Debit + st.Credit;
				AddStockTrans(st);
				st.ItemNo++;
			}
			// Without lot rows, a single movement is written with the line quantity.
			if(dtLots.Rows.Count == 0) AddStockTrans(st);
		}
	}

	/// <summary>
	/// Inserts one STOCKTRANS row. The description is cut to 50 characters, GRADEID is always 0,
	/// and INSERTDATE is the server-adjusted date without a time.
	/// </summary>
	private void AddStockTrans(StockTrans StockTrans_)
	{
		ArrayList SQLParams = new ArrayList();
		AddParams(SQLParams, "COMPANYID", Companyid);
		AddParams(SQLParams, "CPERIODID", Cperiodid);
		AddParams(SQLParams, "STOCKID", StockTrans_.StockId);
		AddParams(SQLParams, "ACTID", StockTrans_.ActId);
		AddParams(SQLParams, "TRANSDATE", StockTrans_.TransDate);
		AddParams(SQLParams, "ITEMNO", StockTrans_.ItemNo);
		AddParams(SQLParams, "TRANSTYPE", StockTrans_.TransType);
		if(StockTrans_.Description.Length > 50) 
			AddParams(SQLParams, "DESCRIPTION", StockTrans_.Description.Substring(0, 50));
		else
			AddParams(SQLParams, "DESCRIPTION", StockTrans_.Description);
		AddParams(SQLParams, "EMPLOYEEID", StockTrans_.EmployeeId);
		AddParams(SQLParams, "ROOT", StockTrans_.Root);
		AddParams(SQLParams, "ROOTID", StockTrans_.RootId);
		AddParams(SQLParams, "GRADEID", 0);
		AddParams(SQLParams, "STOCKLOTSID", StockTrans_.StockLotsId);
		AddParams(SQLParams, "ROOTRECEIPTNO", StockTrans_.RootReceiptNo);
		AddParams(SQLParams, "ROOTRECEIPTITEMNO", StockTrans_.RootReceiptItemNo);
		AddParams(SQLParams, "DEPOTID", StockTrans_.DepotId);
		AddParams(SQLParams, "QEXIT", StockTrans_.QExit);
		AddParams(SQLParams, "QENTRY", StockTrans_.QEntry);
		AddParams(SQLParams, "PRICE", StockTrans_.Price);
		AddParams(SQLParams, "TOTAL", StockTrans_.Total);
		AddParams(SQLParams, "VAT", StockTrans_.Vat);
		AddParams(SQLParams, "VATTOTAL", StockTrans_.VatTotal);
		AddParams(SQLParams, "CURRPRICE", StockTrans_.CurrPrice);
		AddParams(SQLParams, "CURRTOTAL", StockTrans_.CurrTotal);
		AddParams(SQLParams, "CURRCODE", StockTrans_.CurrCode);
		AddParams(SQLParams, "CURREXC", StockTrans_.CurrExc);
		AddParams(SQLParams, "CURRDATE", StockTrans_.CurrDate);
		AddParams(SQLParams, "INSERTDATE", GetDate());
		InsertTable("STOCKTRANS", SQLParams);
	}

	/// <summary>
	/// Converts a quantity using the STOCKUNITS row at position Birim − 2 in ITEMNO order: quantity
	/// × UNITMULT / UNITDIV. Birim 2 uses the first row, so with multiplier 12 and divisor 1, a
	/// quantity of 3 becomes 36. Birim 1, an absent row or a non-positive divisor returns 0.
	/// </summary>
	public double StokBirimCevir(int StockId, int Birim, double Quantity) 
	{ 
		double ReturnQuantity = 0; 
		double Carpan, Bolen;
		DataTable dtBirim = GetDataTable("SELECT * FROM STOCKUNITS (NOLOCK) WHERE COMPANYID = " + Companyid + " AND STOCKID = " + StockId + " ORDER BY ITEMNO");
		for(int i = 0; i < dtBirim.Rows.Count; i++)
		{
			if(i + 1 == Birim - 1)
			{
				Carpan = StrToFloat(dtBirim.Rows[i]["UNITMULT"].ToString());
				Bolen = StrToFloat(dtBirim.Rows[i]["UNITDIV"].ToString());
				if(Bolen > 0)
				{
					ReturnQuantity = Quantity * Carpan / Bolen;
				}
			}
		}
		return ReturnQuantity; 
	}

	/// <summary>
	/// First resets every numeric and string column of Dest to 0 or "". It then copies, by exact
	/// column name, every column that also exists in the source table. Dest columns of other types
	/// keep their earlier values unless they are copied.
	/// </summary>
	public void KarsilikliAlanYaz(DataTable SrcDt, DataTable DestDt, DataRow Source, DataRow Dest)
	{
		for(int i2 = 0; i2 <= DestDt.Columns.Count - 1; i2++)
		{
			string FieldName = DestDt.Columns[i2].ColumnName;
			if(DestDt.Columns[i2].DataType.Name == "Int32") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "Int16") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "short") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "int") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "Int64") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "float") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "Double") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "Decimal") Dest[FieldName] = 0;
			if(DestDt.Columns[i2].DataType.Name == "String") Dest[FieldName] = "";
		}
		for(int i = 0; i <= SrcDt.Columns.Count - 1; i++)
		{
			string FieldName = SrcDt.Columns[i].ColumnName;
			for(int i2 = 0; i2 <= DestDt.Columns.Count - 1; i2++)
			{
				if(DestDt.Columns[i2].ColumnName == FieldName)
				{
					Dest[FieldName] = Source[FieldName];
				}
			}
		}
	}
}

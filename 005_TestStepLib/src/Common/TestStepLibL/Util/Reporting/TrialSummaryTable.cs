/*
 * Builds report tables from reported test results and converts them to and from TableData.
 * CreateTrialSummaryTable makes one table whose header has four fixed columns, then statistic
 * columns, then non-statistic columns; its rows are six summary rows followed by one row per
 * stored trial. CreateTrialImageSummaryTables makes one table per stored trial, holding that
 * trial's user table and its image rows. ReportedTestTrialItem records one compliance step's
 * value, descriptors, image and link when it is constructed, and its two summary flags decide
 * which column group its value goes into.
 */
using System;
using RalroTra;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace TestStepLib
{
  public class TrialSummaryTable
{
      /// <summary>
      /// XmlSerializer writes Type as an attribute and writes Header and Rows as wrapped arrays of
      /// Column and Row elements.
      /// </summary>
      [XmlAttribute("Type")]
    public SummaryTableType Type;
    public string Name;
    public enum SummaryTableType 
    { TRIAL_SUMMARY, IMAGE_SUMMARY, USER_TABLE };
    
    [XmlArrayItem("Column", typeof(Column))]
    [XmlArray("Header")]
    public List<Column> Header = new List<Column>();
    [XmlArray("Rows")]
    [XmlArrayItem("Row", typeof(Row))]
    public List<Row> Rows = new List<Row>();
    
    public TrialSummaryTable()
    {
    }

    /// <summary>
    /// Copies only cell text into new Columns, so every cell gets NONE markup and
    /// ComputeSummaryStats false; Name is left null.
    /// </summary>
    public TrialSummaryTable(TableData table)
{
      Type = SummaryTableType.USER_TABLE;
      foreach (TableData.Column c in table.HeaderRow.Columns)
        Header.Add(new Column(c.Value));
      foreach (TableData.Row r in table.Rows)
{
        Row newRow = new Row();
        foreach (TableData.Column c in r.Columns)
{
          newRow.Columns.Add(new Column(c.Value));
        }
        Rows.Add(newRow);
      }
    }

    /// <summary>
    /// Reverses the TableData constructor, but only cell text is carried over; markup, row types,
    /// row names and user tables are dropped.
    /// </summary>
    public TableData ToTableData()
    {
      TableData td = new TableData();
      foreach (Column c in Header)
      {
        td.HeaderRow.AddColumn(new TableData.Column(c.Name));
      }
      foreach (Row r in Rows)
      {
        TableData.Row row = new TableData.Row();
        foreach (Column c in r.Columns)
          row.AddColumn(new TableData.Column(c.Name));
        td.AddRow(row);
      }
      return td;
    }

    #region Trial Image Summary Tables
    public static IEnumerable<TrialSummaryTable>
      CreateTrialImageSummaryTables(ReportedTest reportedTest)
    {
      List<TrialSummaryTable> tables = new List<TrialSummaryTable>();
      // Only the trials the view filter selects are included, not every stored trial.
      var trials = reportedTest.ReportedTestTrials.
        GetStoredTrialResults(ComplianceReporter.ViewFilterExtremeNTrials);
      // Create a table for each trial, containing its user table
      // and its images
      foreach (ReportedTestTrial trial in trials)
      {
        TrialSummaryTable t = new TrialSummaryTable();
        // TrialNum is shifted by one for display, so a TrialNum of 0 gives "Trial 1".
        string name = "Trial " + (trial.TrialNum + 1);
        t.Name = name;
        t.Header.Add(new Column(name));
        t.Type = SummaryTableType.IMAGE_SUMMARY;

        // Add a row holding the user table of this trial
        if (trial.UserTable.Rows.Count > 0)
        {
          // This row has a name but no cells; the reporter reads the attached UserTable instead.
          Row trow = new Row("My table caption");
          trow.UserTable = trial.UserTable;
          t.Rows.Add(trow);
        }
        
        // When images are shown, each image row has two cells: the trial name followed by the
        // caption with variables substituted, and then the image file.
        if (ComplianceReporter.ViewFilterShowImages == true)
        {
          foreach (ReportedTestTrialItem item in trial.ReportedTestTrialImageItems)
          {
            Row row = new Row();
            row.Columns.Add(new Column(trial.TrialName + ": " + 
                            Evaluator.Instance.SubstituteVars(item.ImageCaption)));
            row.Columns.Add(new Column(item.ImageFile));
            t.Rows.Add(row);
          }
        }
        // A trial with an empty user table and no image rows, which includes the case where images
        // are hidden, produces no table.
        if (t.Rows.Count > 0)
          tables.Add(t);
      }
      return tables;
    }
    #endregion

    #region TrialSummaryTable
    public static TrialSummaryTable CreateTrialSummaryTable(ReportedTest reportedTest)
    {
      TrialSummaryTable t = new TrialSummaryTable();
      t.Name = reportedTest.TestDescription.TestName;

      // Tracks the header names already added so that a repeated name gets only one column. The
      // statistic loop and the non-statistic loop share this list, so a descriptor that matches a
      // statistic name adds no second column.
      List<string> existingStatColumnHeaderDesc = new List<string>();
      t.Header.Add(new Column("Trial", false));
      t.Header.Add(new Column("Result", false));
      t.Header.Add(new Column("Actual Value", true));
      t.Header.Add(new Column("Margin", true));

      foreach (ResultStat s in reportedTest.ReportedTestTrials.ResultsStatList)
      {
        if (!existingStatColumnHeaderDesc.Contains(s.NameWithUnits))
        {
          t.Header.Add(new Column(s.NameWithUnits, true));
          existingStatColumnHeaderDesc.Add(s.NameWithUnits);
        }
      }

      if (reportedTest.TrialSummary.NumTrials > 0)
      {
        // The non-statistic header columns come only from the extreme trial's items. Cells are
        // added to each trial row by position, so a row lines up with the header only if its trial
        // has the same summary items in the same order.
        ReportedTestTrial trial = 
          reportedTest.ReportedTestTrials.GetExtremeStoredTrialResult();
        if (trial != null)
        {
          foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
          {
            if (item.IsSummaryNonStatisticReference)
            {
              if (!existingStatColumnHeaderDesc.Contains(item.SummaryActualDescriptor))
              {
                t.Header.Add(new Column(item.SummaryActualDescriptor, false));
                existingStatColumnHeaderDesc.Add(item.SummaryActualDescriptor);
              }
            }
          }
        }
      }

      List<Row> trialRows = new List<Row>();
      // The extreme trial is looked up again here so its row can be tagged with the accumulation
      // string.
      ReportedTestTrial extremeTrial =
        reportedTest.ReportedTestTrials.GetExtremeStoredTrialResult();
      foreach (ReportedTestTrial trial in 
        reportedTest.ReportedTestTrials.GetStoredTrialResults
        (ComplianceReporter.ViewFilterExtremeNTrials))
      {
        Row trialRow = new Row();
        // This compares references, so only the object returned by GetExtremeStoredTrialResult
        // counts as extreme.
        bool isExtreme = extremeTrial == trial;
        trialRow.Columns.Add(new Column(string.Format("{0}{1}", trial.TrialName,
          isExtreme ? " (" + RunMgr.I.StoreModeAccumulationString + ")" : "")));
        trialRow.Columns.Add(new Column(trial.SummaryPassed ? "PASS" : "FAIL"));
        trialRow.Columns.Add(new Column(trial.SummaryActualValue));
        Column mCol = new Column(trial.SummaryMarginAsPercentString);
        // A PASS status leaves the markup at NONE, and WARN maps to WARNING; any other status also
        // keeps NONE.
        switch (trial.SummaryMarginStatus)
        {
          case ReportedTestTrialComplianceItem.eMarginStatus.FAIL:
            mCol.MarkupType = Column.TableMarkupType.FAIL;
            break;
          case ReportedTestTrialComplianceItem.eMarginStatus.PASS:
            break;
          case ReportedTestTrialComplianceItem.eMarginStatus.WARN:
            mCol.MarkupType = Column.TableMarkupType.WARNING;
            break;
        }
        trialRow.Columns.Add(mCol);

        // First find your statistic reference actual
        // These columns will match up with the statistic columns in the table header
        // and be added to the table first
        foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
        {
          if (item.IsSummaryStatisticReference)
          {
            // Statistic cells are added in item order and have to line up with the statistic
            // header columns, which come from ResultsStatList.
            trialRow.Columns.Add(new Column(item.ActualValue));
          }
        }

        // Then add on the non-statistic actuals AFTER the statistic actuals
        // These columns will match up with those columns added to the table header
        foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
        {
          if (item.IsSummaryNonStatisticReference)
          {
            trialRow.Columns.Add(new Column(item.ActualValue));
          }
        }
        trialRows.Add(trialRow);
      }

      // Works on a copy so that ResultsStatList itself is not changed. After the two inserts at
      // index 0 the order is ActualValueStats, MarginStats, then the list, which matches the
      // Actual Value and Margin header columns.
      var statsList = new List<ResultStat>(reportedTest.ReportedTestTrials.ResultsStatList);
      statsList.Insert(0, reportedTest.ReportedTestTrials.MarginStats);
      statsList.Insert(0, reportedTest.ReportedTestTrials.ActualValueStats);
      Row rowAvg = new Row("Avg");
      Row rowStdDev = new Row("StdDev");
      Row rowRange = new Row("Range");
      Row rowMin = new Row("Min");
      Row rowMax = new Row("Max");
      Row rowSum = new Row("Sum");

      var rows = new List<Row>();
      rows.Add(rowAvg);
      rows.Add(rowStdDev);
      rows.Add(rowRange);
      rows.Add(rowMin);
      rows.Add(rowMax);
      rows.Add(rowSum);
      // Each summary row starts with its name under Trial and an empty cell under Result, so its
      // statistic cells line up from the Actual Value column onward.
      foreach (Row row in rows)
      {
        row.Type = Row.TableRowType.SUMMARY_ROW;
        row.Columns.Add(new Column(row.Name));
        row.Columns.Add(new Column(""));
      }
      // Each statistic adds one formatted cell to each of the six summary rows, in the same order
      // across all six.
      foreach (ResultStat s in statsList)
      {
        rowAvg.Columns.Add(new Column(s.AverageFormatted));
        rowStdDev.Columns.Add(new Column(s.StdDevFormatted));
        rowRange.Columns.Add(new Column(s.RangeFormatted));
        rowMin.Columns.Add(new Column(s.MinFormatted));
        rowMax.Columns.Add(new Column(s.MaxFormatted));
        rowSum.Columns.Add(new Column(s.SumFormatted));
      }
      // The summary rows are placed ahead of the trial rows.
      t.Rows.AddRange(rows);
      t.Rows.AddRange(trialRows);
      return t;
    }
    #endregion

      /// <summary>
      /// ComputeSummaryStats is a get-only property backed by a private field, so XmlSerializer
      /// does not save it, and a deserialized column reads false.
      /// </summary>
      public class Column
      {
        public string Name;
        [XmlAttribute("MarkupType")]
        public TableMarkupType MarkupType;
        public enum TableMarkupType
          { NONE, FAIL, PASS, WARNING, EMPHASIZE };
        private bool mComputeSummaryStats = false;
        public Column()
        {
        }
        public bool ComputeSummaryStats
        {
          get { return mComputeSummaryStats; }
        }
        public Column(string name)
        {
          Name = name;
        }
        public Column(string name, bool ComputeSummaryStats)
        {
          Name = name;
          mComputeSummaryStats = ComputeSummaryStats;
        }
      }
      /// <summary>
      /// Rows default to DATA_ROW. Name is get-only and is not serialized, while UserTable has a
      /// public getter and setter and is serialized as a nested table.
      /// </summary>
      public class Row
      {
        public enum TableRowType { SUMMARY_ROW, HEADER_ROW, DATA_ROW };
        private TrialSummaryTable mUserTable ;
        [XmlArray("Columns")]
        [XmlArrayItem("Column", typeof(Column))]
        public List<Column> Columns = new List<Column>();
        [XmlAttribute("Type")]
        public TableRowType Type = TableRowType.DATA_ROW;
        private string mName = string.Empty;
        public Row()
        {
        }
        public string Name
        {
          get { return mName; }
        }
        public TrialSummaryTable UserTable
        {
          get {return mUserTable;}
          set {mUserTable = value;}
        }
        public Row(string s)
        {
          mName = s;
        }
      }
    }

  /// <summary>
  /// Serialized with "Result" as its root element name.
  /// </summary>
  [XmlRootAttribute("Result")]
  public class ReportedTestTrialItem
  {
    public string Units = string.Empty;
    public string ActualText;
    public string ActualDescriptorNoSummary;
    public string ActualDescriptor;
    public string ActualValue;
    public double DoubleActualValue = Double.NaN;

    public string DescriptorTag;
    public string ShortDescriptorTag;
    public bool InsertAtFront;

    private string mImageFile;
    private bool mAccumulateStatistics;
    private string mImageCaption;

    private string mReportImageDescription;

    public string LinkText = "";
    public string LinkFile = "";
    public bool IsFixedWidthText;
    public int StepNum;

    public bool IsSummaryReference = true;

    public ReportedTestTrialItem(ComplianceStep cstep)
    {
      Evaluator.Instance.SubstituteVars(cstep.GetTestDescriptor(Evaluator.Instance, cstep));
      string tmp = Evaluator.Instance.SubstituteVars(cstep.ActualDescriptor);
      ActualDescriptor = Utils.CopyString(tmp);
      AccumulateStatistics = cstep.AccumulateStatistics;
      // This has to run after AccumulateStatistics is copied, because an empty text actual sets
      // that flag back to false.
      mSetActualValue(Evaluator.Instance, cstep);

      Units = cstep.Units;
      ImageFile = cstep.Imagefile;
      IsSummaryReference = cstep.SummaryReference;
      InsertAtFront = cstep.InsertAtFront;
      DoubleActualValue = cstep.DoubleActualValue;

      ImageCaption = Utils.CopyString(cstep.ImageCaption);
      ReportImageDescription = Utils.CopyString(cstep.ReportImageDescription);
      // The link fields are copied only when LinkFile is neither null nor empty; otherwise both
      // stay "".
      if (cstep.LinkFile != null)
      {
        if (cstep.LinkFile != "")
        {
          LinkFile = cstep.LinkFile;
          LinkText = cstep.LinkText;
        }
      }
      ReportImageDescription = Utils.CopyString(cstep.ReportImageDescription);
      IsFixedWidthText = cstep.code;
      ImageFile = Utils.CopyString(cstep.Imagefile);
    }

    public string ImageFile
    {
      get { return mImageFile; }
      set { mImageFile = value; }
    }

    public bool AccumulateStatistics
    {
      get { return mAccumulateStatistics; }
      set { mAccumulateStatistics = value; }
    }

    /// <summary>
    /// Falls back to ActualDescriptor when no caption has been set.
    /// </summary>
    public string ImageCaption
    {
      get
      {
        if (mImageCaption != null)
          return mImageCaption;
        else
          return ActualDescriptor;
      }
      set { mImageCaption = value; }
    }


    /// <summary>
    /// An item without an image reports ReportImageDescription, which falls back to the caption and
    /// then to ActualDescriptor. An item with an image reports ActualDescriptor directly.
    /// </summary>
    public string SummaryActualDescriptor
    {
      get
      {
        if (HasImage == false)
          return ReportImageDescription;
        else
          return ActualDescriptor;
      }
    }

    public string ReportImageDescription
    {
      get
      {
        if (mReportImageDescription != null)
          return mReportImageDescription;
        else return ImageCaption;
      }
      set { mReportImageDescription = value; }
    }

    /// <summary>
    /// True when ActualValue equals "(see HTML Report)", ignoring case; assigning to this property
    /// has no effect.
    /// </summary>
    public bool ImageOnly
    {
      get
      {
        bool retVal = (string.Compare(ActualValue,"(see HTML Report)",true)==0);
        return retVal;
      }
      set
      {
      }
    }

    public bool HasImage
    {
      get { return !string.IsNullOrEmpty(mImageFile); }
    }

    /// <summary>
    /// The two flags split summary references by AccumulateStatistics, so an item with
    /// IsSummaryReference false belongs to neither group.
    /// </summary>
    public bool IsSummaryNonStatisticReference
    {
      get { return IsSummaryReference && !AccumulateStatistics; }
    }
    public bool IsSummaryStatisticReference
    {
      get { return IsSummaryReference && AccumulateStatistics; }
    }

    public ReportedTestTrialItem()
{
    }

    /// <summary>
    /// Groups thousands and keeps up to four decimals, for example 1234.5 formats as "1,234.5".
    /// </summary>
    public const string FormatStr = "#,##0.####";
    /// <summary>
    /// Set from the step in mSetActualValue. It stays null for an item built with the parameterless
    /// constructor, and then IsNumeric compares the text instead.
    /// </summary>
    private bool? mIsNumeric = null;
    /// <summary>
    /// Determine whether the ActualValue can be converted to a number. 
    /// e.g. '10.0 mV' gives true, '(no value)' gives false.
    /// Note that the string must match the number precisely using current culture
    /// settings. "10xyz mV" or "1.0 mV 350 usec" will NOT match.
    /// </summary>
    public bool IsNumeric()
    {
      // Uses the cached flag when it exists; otherwise it checks the text. For example,
      // DoubleActualValue 10 with Units "mV" and ActualValue "10mV" gives true.
      if (mIsNumeric.HasValue == false)
        return ActualValue.StartsWith(DoubleActualValue.ToString())
                    && ActualValue.EndsWith(Units);
      else return mIsNumeric.GetValueOrDefault();
    }

    /// <summary>
    /// Throws when both ActualText and ActualValue are non-empty; null and "" both count as empty.
    /// </summary>
    private void mAssertValidActual()
    {
      bool hasText = ActualText != null && ActualText != string.Empty;
      bool hasNum = ActualValue != null && ActualValue != string.Empty;
      if (hasNum == true && hasText == true)
      {
        string msg = "A compliance step cannot have both ActualText and an SummaryActualValue";
        throw new Exception(msg);
      }
    }

    /// <summary>
    /// For a numeric step, the expression is evaluated, formatted with the step's precision digits
    /// and given its units. For any other step, variables are substituted into the text.
    /// </summary>
    private void mSetActualValue(Evaluator e, ComplianceStep cs)
    {
      int PrecisionDigits = ComplianceStep.GetPrecisionDigits(cs);
      mAssertValidActual();
      mIsNumeric = cs.IsNumeric;
      if (cs.IsNumeric)
      {
        double a = e.Evaluate(cs.ActualValue);
        ActualValue = Evaluator.FormatSci(a, PrecisionDigits) + cs.GetUnits();
      }
      else
      {
        ActualValue = e.SubstituteVars(cs.ActualText);
        if (string.IsNullOrEmpty(ActualValue))
        {
          // An empty text becomes "(no value)", and clearing AccumulateStatistics moves a summary
          // item from the statistic group into the non-statistic group.
          ActualValue = "(no value)";
          AccumulateStatistics = false;
        }
      }
    }
  }
}

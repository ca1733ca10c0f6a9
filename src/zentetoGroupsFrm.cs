using System;
using System.Data;
using System.Windows.Forms;
using ILVSLib;
using ILVSLib.Datastores;

namespace dalvaFen
{
  /// <summary>
  /// Groups set-up: lists alcGroups of the exnUsers catalog; Add and Edit open zentetoGroupFrm,
  /// owned by this form, which writes the change back.
  /// </summary>
  public class zentetoGroupsFrm : ilFormDialog
  {
    private DevExpress.XtraGrid.GridControl gcGroups;
    internal DevExpress.XtraGrid.Views.Grid.GridView xgvGroups;
    private DevExpress.XtraGrid.Columns.GridColumn colCode;
    private DevExpress.XtraGrid.Columns.GridColumn colDescription;
    private DevExpress.XtraEditors.SimpleButton btnAdd;
    private DevExpress.XtraEditors.SimpleButton btnEdit;

    public zentetoGroupsFrm(DatastoreSpec dsSpec)
    {
      InitializeComponent();
      AdjustStandardButtonsPositions(true, false);
      DsSpec = dsSpec;
      // Same server as the spec, but the catalog is always exnUsers.
      Datastore = Datastores.CreateDatastore(ilLIB.WriteToken("Initial catalog",
        SQLServerDatastore.PrepareConnectionString(dsSpec), "exnUsers", ";"), ConnectionType.SqlServer);
      Groups = Datastore.CreateAndLoadDatatable("Groups", "Select * From alcGroups");
      gcGroups.DataSource = Groups;
    }

    /// <summary>
    /// The shared spec handed in; zentetoGroupFrm changes its DBName for a moment.
    /// </summary>
    public DatastoreSpec DsSpec { get; private set; }
    public Datastore Datastore { get; private set; }
    public DataTable Groups { get; private set; }

    // ------------------------------- SetupGroups -------
    public static void SetupGroups(DatastoreSpec dsSpec)
    {
      using (zentetoGroupsFrm loFrm = new zentetoGroupsFrm(dsSpec))
      {
        loFrm.ShowDialog();
      }
    }

    // ------------------------------- ShowGroupFrm -------
    private void ShowGroupFrm(bool isNew)
    {
      using (zentetoGroupFrm loFrm = new zentetoGroupFrm(isNew))
      {
        loFrm.Owner = this;
        loFrm.ShowDialog();
      }
    }

    private void btnAdd_Click(object sender, EventArgs e)
    {
      ShowGroupFrm(true);
    }

    private void btnEdit_Click(object sender, EventArgs e)
    {
      if (xgvGroups.GetFocusedRowCellValue("Id") != null)
        ShowGroupFrm(false);
    }

    private void InitializeComponent()
    {
      this.gcGroups = new DevExpress.XtraGrid.GridControl();
      this.xgvGroups = new DevExpress.XtraGrid.Views.Grid.GridView(this.gcGroups);
      this.colCode = new DevExpress.XtraGrid.Columns.GridColumn();
      this.colDescription = new DevExpress.XtraGrid.Columns.GridColumn();
      this.btnAdd = new DevExpress.XtraEditors.SimpleButton();
      this.btnEdit = new DevExpress.XtraEditors.SimpleButton();
      this.SuspendLayout();
      // 
      // gcGroups
      // 
      this.gcGroups.Columns.AddRange(new DataGridViewColumn[] { this.colCode, this.colDescription });
      this.gcGroups.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gcGroups.Name = "gcGroups";
      // 
      // colCode
      // 
      this.colCode.FieldName = "Code";
      this.colCode.HeaderText = "Code";
      // 
      // colDescription
      // 
      this.colDescription.FieldName = "Description";
      this.colDescription.HeaderText = "Description";
      this.colDescription.Width = 250;
      // 
      // btnAdd
      // 
      this.btnAdd.Location = new System.Drawing.Point(8, 8);
      this.btnAdd.Name = "btnAdd";
      this.btnAdd.Text = "Add";
      this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
      // 
      // btnEdit
      // 
      this.btnEdit.Location = new System.Drawing.Point(89, 8);
      this.btnEdit.Name = "btnEdit";
      this.btnEdit.Text = "Edit";
      this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
      // 
      // zentetoGroupsFrm
      // 
      this.ClientSize = new System.Drawing.Size(400, 300);
      this.Controls.Add(this.gcGroups);
      this.Controls.SetChildIndex(this.gcGroups, 0);
      this.pcDialog.Controls.Add(this.btnAdd);
      this.pcDialog.Controls.Add(this.btnEdit);
      this.Name = "zentetoGroupsFrm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Groups";
      this.ResumeLayout(false);
    }

  } // zentetoGroupsFrm
} // dalvaFen

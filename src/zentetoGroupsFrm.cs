/*
 * Lists the groups of the users catalog in a grid and, beside it, a checked list of every user
 * whose checks show the links to the focused group. The constructor loads the groups, users and
 * links once. Binding the grid then triggers ShowGroupUsers, which recomputes every check from the
 * in-memory link table and runs again on each focus change. A click on a user adds or deletes link
 * rows and writes them back straight away. m_Loading keeps the checks that ShowGroupUsers sets
 * itself from being taken as user edits.
 */
using System;
using System.Data;
using System.Windows.Forms;
using ILVSLib;
using ILVSLib.Datastores;

namespace dalvaFen
{
  /// <summary>
  /// Groups set-up: lists alcGroups of the exnUsers catalog; Add and Edit open zentetoGroupFrm,
  /// owned by this form, which writes the change back. Beside the groups, the users of alcAMUsers
  /// are checked when alcUserGroups links them to the focused group.
  /// </summary>
  public class zentetoGroupsFrm : ilFormDialog
  {
    private DevExpress.XtraGrid.GridControl gcGroups;
    internal DevExpress.XtraGrid.Views.Grid.GridView xgvGroups;
    private DevExpress.XtraGrid.Columns.GridColumn colCode;
    private DevExpress.XtraGrid.Columns.GridColumn colDescription;
    private DevExpress.XtraEditors.SimpleButton btnAdd;
    private DevExpress.XtraEditors.SimpleButton btnEdit;
    private DevExpress.XtraEditors.CheckedListBoxControl clbUsers;
    /// <summary>
    /// Item i of clbUsers is row i of m_Users, because the items are added in row order; FindLinks
    /// and the check handler rely on this.
    /// </summary>
    private DataTable m_Users;
    private DataTable m_UserGroups;
    /// <summary>
    /// True only while ShowGroupUsers sets checks, because SetItemChecked raises ItemCheck too.
    /// </summary>
    private bool m_Loading;

    public zentetoGroupsFrm(DatastoreSpec dsSpec)
    {
      InitializeComponent();
      AdjustStandardButtonsPositions(true, false);
      DsSpec = dsSpec;
      // All three tables come from the shared users datastore; dsSpec is only kept in DsSpec.
      Datastore = dalvaFen.UsersDatastore;
      Groups = Datastore.CreateAndLoadDatatable("Groups", "Select * From alcGroups");
      m_Users = Datastore.CreateAndLoadDatatable("Users", "Select UserGID, UserId, Name From alcAMUsers Order By UserId");
      m_UserGroups = Datastore.CreateAndLoadDatatable("UserGroups", "Select * From alcUserGroups");
      foreach (DataRow dr in m_Users.Rows)
      {
        clbUsers.Items.Add(string.Format("{0} ({1})", dr["UserId"], dr["Name"]));
      }
      // Bound last: binding focuses the first group, which checks its users.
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
        // Modal; the form is disposed when the dialog closes.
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
      // Edit does nothing when no row is focused, for example when the grid is empty.
      if (xgvGroups.GetFocusedRowCellValue("Id") != null)
        ShowGroupFrm(false);
    }

    // ------------------------------- FindLinks -------
    private DataRow[] FindLinks(int userNo, object groupId)
    {
      // Builds a DataTable.Select filter and doubles single quotes so an id such as o'x stays one
      // literal ('o''x'). Select skips rows marked deleted, so a cleared link is not found again.
      // A null groupId becomes '' here.
      return m_UserGroups.Select(string.Format("UserId = '{0}' and GroupId = '{1}'",
        m_Users.Rows[userNo]["UserGID"].ToString().Replace("'", "''"), Convert.ToString(groupId).Replace("'", "''")));
    }

    // ------------------------------- ShowGroupUsers -------
    private void ShowGroupUsers(object sender, EventArgs e)
    {
      // Null when no group row is focused.
      object loGroupId = xgvGroups.GetFocusedRowCellValue("Id");
      m_Loading = true;
      for (int lnI = 0; lnI < m_Users.Rows.Count; lnI++)
      {
        // A user is checked when at least one link row joins it to the group.
        clbUsers.SetItemChecked(lnI, FindLinks(lnI, loGroupId).Length > 0);
      }
      // With no group focused the list is disabled, so a click can't make a link with a null
      // GroupId.
      clbUsers.Enabled = loGroupId != null;
      m_Loading = false;
    }

    // ------------------------------- clbUsers_ItemCheck -------
    private void clbUsers_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      if (m_Loading)
        return;
      // Checking links the user to the focused group, clearing removes the link; both are written
      // back at once, keyed on Id.
      object loGroupId = xgvGroups.GetFocusedRowCellValue("Id");
      // ItemCheck fires before the check changes, so NewValue is the state the user asked for.
      if (e.NewValue == CheckState.Checked)
      {
        DataRow dr = m_UserGroups.NewRow();
        // A fresh Guid gives the key that the update commands match on.
        dr["Id"] = Guid.NewGuid();
        dr["UserId"] = m_Users.Rows[e.Index]["UserGID"];
        dr["GroupId"] = loGroupId;
        m_UserGroups.Rows.Add(dr);
      }
      else
      {
        foreach (DataRow dr in FindLinks(e.Index, loGroupId))
        {
          // Deleting marks the rows, so the update below sends a DELETE for each of them.
          dr.Delete();
        }
      }
      // The adapter sends only rows with pending changes and accepts them afterwards, so each
      // click writes just its own insert or deletes.
      Datastore.UpdateDB(m_UserGroups, "alcUserGroups",
        Datastore.GetCommands(m_UserGroups, "alcUserGroups", "Id", "", ""));
    }

    /// <summary>
    /// CurrentCellChanged on the grid is what runs ShowGroupUsers. clbUsers starts disabled until
    /// that handler finds a focused group.
    /// </summary>
    private void InitializeComponent()
    {
      this.gcGroups = new DevExpress.XtraGrid.GridControl();
      this.xgvGroups = new DevExpress.XtraGrid.Views.Grid.GridView(this.gcGroups);
      this.colCode = new DevExpress.XtraGrid.Columns.GridColumn();
      this.colDescription = new DevExpress.XtraGrid.Columns.GridColumn();
      this.btnAdd = new DevExpress.XtraEditors.SimpleButton();
      this.btnEdit = new DevExpress.XtraEditors.SimpleButton();
      this.clbUsers = new DevExpress.XtraEditors.CheckedListBoxControl();
      this.SuspendLayout();
      // 
      // gcGroups
      // 
      this.gcGroups.Columns.AddRange(new DataGridViewColumn[] { this.colCode, this.colDescription });
      this.gcGroups.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gcGroups.Name = "gcGroups";
      this.gcGroups.CurrentCellChanged += new System.EventHandler(this.ShowGroupUsers);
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
      // clbUsers
      // 
      this.clbUsers.CheckOnClick = true;
      this.clbUsers.Dock = System.Windows.Forms.DockStyle.Right;
      this.clbUsers.Enabled = false;
      this.clbUsers.Name = "clbUsers";
      this.clbUsers.Width = 200;
      this.clbUsers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbUsers_ItemCheck);
      // 
      // zentetoGroupsFrm
      // 
      this.ClientSize = new System.Drawing.Size(600, 300);
      this.Controls.Add(this.clbUsers);
      this.Controls.Add(this.gcGroups);
      this.Controls.SetChildIndex(this.clbUsers, 0);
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

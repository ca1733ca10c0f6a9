/*
 * A dialog that adds or edits one row of the owner's groups table and saves it to alcGroups. Code
 * and Description are bound to the two text boxes in Load, checked in the OK handler and then
 * written either to a new DataRow or to the owner grid's focused row. One UpdateDB call, keyed on
 * Id, saves both cases. For a new group, the owner's shared DsSpec temporarily points at the new
 * Code while the projects service is constructed.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ILVSLib;
using ILStandardLIB;
using DevExpress.XtraEditors.Repository;
using ILVSLib.Datastores;
using System.Xml.Serialization;
using DevExpress.XtraGrid.Columns;

namespace dalvaFen
{
  /// <summary>
  /// Dialog for adding or editing one group; it must be shown with a zentetoGroupsFrm as owner,
  /// because GroupsFrm depends on it.
  /// </summary>
  public class zentetoGroupFrm : ilFormDialog
  {
    private bool m_isNew;
    private System.ComponentModel.IContainer components = null;
    private DevExpress.XtraEditors.LabelControl lblCode;
    private DevExpress.XtraEditors.LabelControl lblDescription;
    private DevExpress.XtraEditors.TextEdit teCode;
    private DevExpress.XtraEditors.TextEdit teDescription;

    public zentetoGroupFrm(bool isNew)
    {
      InitializeComponent();
      AdjustStandardButtonsPositions(true, true);
      m_isNew = isNew;
    }

    private zentetoGroupsFrm GroupsFrm
    {
      get
      {
        return Owner as zentetoGroupsFrm;
      }
    }


    public string Code { get; set; }
    public string Description { get; set; }

    // -------------------------------CheckIfCodeExists-------
    private void CheckIfCodeExists()
    {
      // Single quotes are doubled because the code goes into a DataTable.Select filter literal.
      DataRow[] drGroups = GroupsFrm.Groups.Select(string.Format("Code = '{0}'", Code.Replace("'", "''")));
      if (drGroups.Length > 0)
      {
        // When editing, a match whose Id is the focused row's Id is the row being edited, so it is
        // allowed; a new group may match no existing row.
        if ((m_isNew) || (drGroups[0]["Id"].ToString() != GroupsFrm.xgvGroups.GetFocusedRowCellValue("Id").ToString()))
          ilLIB.MessageException("Group code should be unique");
      }
    }

    // ------------------------------ btnOk_Click --------------
    private void btnOk_Click(object sender, EventArgs e)
    {
      // The values come from the data bindings set up in Load.
      Code = Code.Trim();
      Description = Description.Trim();
      if ((Code == "") || (Description == ""))
        ilLIB.MessageException("Group code/description should have values");
      if (Code.IndexOf(' ') >= 0)
        ilLIB.MessageException("No spaces allowed in code");
      CheckIfCodeExists();
      DataTable dt = GroupsFrm.Groups;
      if (m_isNew)
      {
        string lcDB = GroupsFrm.DsSpec.DBName;
        try
        {
          // The projects service is constructed against a spec whose DBName is the new Code,
          // because the group's Code is its database name. The finally block restores the owner's
          // original DBName even if the constructor throws, and in that case no row is added.
          GroupsFrm.DsSpec.DBName = Code;
          new exnServerHost.exnServerProjectsHostServices(GroupsFrm.DsSpec);
          GroupsFrm.DsSpec.DBName = "";
          DataRow dr = dt.NewRow();
          dr["Id"] = Guid.NewGuid();
          dr["Code"] = Code;
          dr["Description"] = Description;
          dt.Rows.Add(dr);
        }
        finally
        {
          GroupsFrm.DsSpec.DBName = lcDB;
        }
      }
      else
      {
        // UpdateCurrentRow commits the grid edit to the underlying DataTable, so the UpdateDB call
        // below sees the change.
        GroupsFrm.xgvGroups.SetFocusedRowCellValue("Code", Code);
        GroupsFrm.xgvGroups.SetFocusedRowCellValue("Description", Description);
        GroupsFrm.xgvGroups.UpdateCurrentRow();
      }
      GroupsFrm.Datastore.UpdateDB(dt, "alcGroups",
        GroupsFrm.Datastore.GetCommands(dt, "alcGroups", "Id", "", ""));

      // The designer sets btnOk's DialogResult to None, so the dialog closes only here, after the
      // save has succeeded.
      DialogResult = DialogResult.OK;
    } // btnOk_Click

    // ------------------------------- zentetoGroupFrm_Load ------------
    private void zentetoGroupFrm_Load(object sender, EventArgs e)
    {
      if (m_isNew)
      {
        Code = "";
        Description = "";
        ActiveControl = teCode;
      }
      else
      {
        Code = GroupsFrm.xgvGroups.GetFocusedRowCellValue("Code").ToString();
        // An existing code cannot be changed, since a database was created under that name.
        teCode.Enabled = false;
        Description = GroupsFrm.xgvGroups.GetFocusedRowCellValue("Description").ToString();
        ActiveControl = teDescription;
      }
      // The bindings are added after the values are set, so the text boxes show them at once.
      teCode.DataBindings.Add("Text", this, "Code");
      teDescription.DataBindings.Add("Text", this, "Description");

    } // zentetoGroupFrm_Load

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.lblCode = new DevExpress.XtraEditors.LabelControl();
      this.lblDescription = new DevExpress.XtraEditors.LabelControl();
      this.teCode = new DevExpress.XtraEditors.TextEdit();
      this.teDescription = new DevExpress.XtraEditors.TextEdit();
      ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).BeginInit();
      this.pcDialog.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.teCode.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.teDescription.Properties)).BeginInit();
      this.SuspendLayout();
      // 
      // pcDialog
      // 
      this.pcDialog.Location = new System.Drawing.Point(0, 91);
      this.pcDialog.Size = new System.Drawing.Size(353, 43);
      // 
      // btnOk
      // 
      this.btnOk.DialogResult = System.Windows.Forms.DialogResult.None;
      this.btnOk.Location = new System.Drawing.Point(166, 8);
      this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(265, 8);
      // 
      // ttcCommon
      // 
      this.ttcCommon.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(161)));
      this.ttcCommon.Appearance.Options.UseFont = true;
      // 
      // lblCode
      // 
      this.lblCode.Location = new System.Drawing.Point(13, 13);
      this.lblCode.Name = "lblCode";
      this.lblCode.Size = new System.Drawing.Size(25, 13);
      this.lblCode.TabIndex = 1;
      this.lblCode.Text = "Code";
      // 
      // lblDescription
      // 
      this.lblDescription.Location = new System.Drawing.Point(12, 46);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new System.Drawing.Size(53, 13);
      this.lblDescription.TabIndex = 2;
      this.lblDescription.Text = "Description";
      // 
      // teCode
      // 
      this.teCode.Location = new System.Drawing.Point(78, 13);
      this.teCode.Name = "teCode";
      this.teCode.Size = new System.Drawing.Size(119, 20);
      this.teCode.TabIndex = 3;
      // 
      // teDescription
      // 
      this.teDescription.Location = new System.Drawing.Point(78, 46);
      this.teDescription.Name = "teDescription";
      this.teDescription.Size = new System.Drawing.Size(261, 20);
      this.teDescription.TabIndex = 4;
      // 
      // zentetoGroupFrm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ClientSize = new System.Drawing.Size(353, 134);
      this.ControlBox = false;
      this.Controls.Add(this.teDescription);
      this.Controls.Add(this.teCode);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.lblCode);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "zentetoGroupFrm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Group";
      this.Load += new System.EventHandler(this.zentetoGroupFrm_Load);
      this.Controls.SetChildIndex(this.pcDialog, 0);
      this.Controls.SetChildIndex(this.lblCode, 0);
      this.Controls.SetChildIndex(this.lblDescription, 0);
      this.Controls.SetChildIndex(this.teCode, 0);
      this.Controls.SetChildIndex(this.teDescription, 0);
      ((System.ComponentModel.ISupportInitialize)(this.pcDialog)).EndInit();
      this.pcDialog.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.teCode.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.teDescription.Properties)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
 
  } // zentetoGroupFrm
} // dalvaFen

// Stand-in for the maker's base dialog (ilFormDialog) and its table selection dialog (ilSelFromDT).
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace ILVSLib
{
  //--------------------------------------------- ilFormDialog ----------------------------
  // A dialog with OK and Cancel on a panel at its bottom.
  public class ilFormDialog : Form
  {
    public PanelControl pcDialog = new PanelControl();
    public SimpleButton btnOk = new SimpleButton();
    public SimpleButton btnCancel = new SimpleButton();
    protected ToolTipController ttcCommon = new ToolTipController();

    public ilFormDialog()
    {
      btnOk.Text = "OK";
      btnOk.DialogResult = DialogResult.OK;
      btnCancel.Text = "Cancel";
      btnCancel.DialogResult = DialogResult.Cancel;
      btnOk.Anchor = btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      btnOk.Top = btnCancel.Top = 8;
      pcDialog.Height = 43;
      pcDialog.Dock = DockStyle.Bottom;
      pcDialog.Controls.Add(btnOk);
      pcDialog.Controls.Add(btnCancel);
      Controls.Add(pcDialog);
      AcceptButton = btnOk;
      CancelButton = btnCancel;
    }

    // ------------------------------------------ AdjustStandardButtonsPositions --------
    // Shows the buttons asked for and lines them up at the right of pcDialog, Cancel last.
    protected void AdjustStandardButtonsPositions(bool showOk, bool showCancel)
    {
      btnOk.Visible = showOk;
      btnCancel.Visible = showCancel;
      int lnLeft = pcDialog.ClientSize.Width;
      if (showCancel)
      {
        lnLeft -= btnCancel.Width + 8;
        btnCancel.Left = lnLeft;
      }
      if (showOk)
      {
        lnLeft -= btnOk.Width + 8;
        btnOk.Left = lnLeft;
      }
    }
  }

  //--------------------------------------------- ilSelFromDT ----------------------------
  // Lists the named columns of a table; OK sets Res to the focused row's value of the result column.
  // The layout name and the last two arguments are not used by this stand-in.
  public class ilSelFromDT : ilFormDialog
  {
    GridControl m_Grid = new GridControl();
    string m_ResultColumn;

    public ilSelFromDT(Guid id, DataTable dt, string layoutName, string columns, string resultColumn,
      string caption, object context, string options)
    {
      Text = caption;
      ClientSize = new Size(400, 300);
      m_ResultColumn = resultColumn;
      foreach (string lcColumn in columns.Split(','))
      {
        m_Grid.Columns.Add(new GridColumn() { FieldName = lcColumn, HeaderText = lcColumn });
      }
      m_Grid.DataSource = dt;
      m_Grid.Dock = DockStyle.Fill;
      Controls.Add(m_Grid);
      m_Grid.BringToFront();
      btnOk.Click += btnOk_Click;
      AdjustStandardButtonsPositions(true, true);
    }

    public string Res { get; private set; } = "";

    private void btnOk_Click(object sender, EventArgs e)
    {
      Res = Convert.ToString(new GridView(m_Grid).GetFocusedRowCellValue(m_ResultColumn));
    }
  }
}

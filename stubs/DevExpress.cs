// Stand-in for the DevExpress controls, which no registry serves: thin subclasses of the
// Windows Forms controls that do the real work.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
  public class LabelControl : Label
  {
    public LabelControl()
    {
      AutoSize = true;
    }
  }

  public class SimpleButton : Button { }

  public class CheckedListBoxControl : CheckedListBox { }

  public class TextEdit : TextBox
  {
    public Repository.RepositoryItemTextEdit Properties { get; } = new Repository.RepositoryItemTextEdit();
  }

  public class PanelControl : Panel, ISupportInitialize
  {
    public void BeginInit() { }
    public void EndInit() { }
  }
}

namespace DevExpress.XtraEditors.Repository
{
  public class RepositoryItemTextEdit : ISupportInitialize
  {
    public void BeginInit() { }
    public void EndInit() { }
  }
}

namespace DevExpress.Utils
{
  public class AppearanceOptions
  {
    public bool UseFont { get; set; }
  }

  public class AppearanceObject
  {
    public Font Font { get; set; }
    public AppearanceOptions Options { get; } = new AppearanceOptions();
  }

  public class ToolTipController : ToolTip
  {
    public AppearanceObject Appearance { get; } = new AppearanceObject();
  }
}

namespace DevExpress.XtraGrid
{
  // A read-only grid that shows one row at a time as focused.
  public class GridControl : DataGridView
  {
    public GridControl()
    {
      AutoGenerateColumns = false;
      ReadOnly = true;
      AllowUserToAddRows = false;
      AllowUserToDeleteRows = false;
      MultiSelect = false;
      SelectionMode = DataGridViewSelectionMode.FullRowSelect;
    }
  }
}

namespace DevExpress.XtraGrid.Columns
{
  public class GridColumn : DataGridViewTextBoxColumn
  {
    public string FieldName { get { return DataPropertyName; } set { DataPropertyName = value; } }
  }
}

namespace DevExpress.XtraGrid.Views.Grid
{
  // The view of a GridControl: reads and writes the focused row of its data source.
  public class GridView
  {
    GridControl m_Grid;

    public GridView(GridControl grid)
    {
      m_Grid = grid;
    }

    DataRowView FocusedRow
    {
      // Only rows bound from a DataTable or DataView are seen here; with any other data source the
      // focused row is null in this stub, while the DevExpress view reads rows of any bound list.
      get { return m_Grid.CurrentRow == null ? null : m_Grid.CurrentRow.DataBoundItem as DataRowView; }
    }

    public object GetFocusedRowCellValue(string fieldName)
    {
      return FocusedRow == null ? null : FocusedRow[fieldName];
    }

    public void SetFocusedRowCellValue(string fieldName, object value)
    {
      FocusedRow[fieldName] = value;
    }

    public void UpdateCurrentRow()
    {
      FocusedRow.EndEdit();
    }
  }
}

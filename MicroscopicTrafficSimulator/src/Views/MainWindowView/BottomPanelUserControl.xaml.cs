namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
  /// <summary>
  /// Interaction logic for BottomPanelUserControl.xaml
  /// </summary>
  public partial class BottomPanelUserControl
  {
    public BottomPanelUserControl()
    {
      InitializeComponent();
    }
  }
}

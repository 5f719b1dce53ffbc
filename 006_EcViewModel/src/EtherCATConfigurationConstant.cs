/*
 * Win32 MessageBox flags: first button as default, information icon shown.
 */
namespace EcViewModel {
  public class EtherCATConfigurationConstant {

    public static uint MB_DEFBUTTON1 = 0x00000000;
    public static uint MB_ICONINFORMATION = 0x00000040;

  }
}

/*
 * Contract for a control that loads its data and supplies a title.
 */
namespace SelroVo.Controls {
    public interface IZenneliaUserControl {
        
        void InitData();
        
        string GetTitle();
    }
}

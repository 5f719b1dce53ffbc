/*
 * View model for one tree display style choice, pairing an ETreeStyle value with a text index
 * whose localized text, looked up through LangMan, becomes its display name.
 */
namespace EcViewModel
{
    public class TreeStyleViewModel : ViewModelBase
    {
        #region public
        /// <summary>
        /// ツリー表示のスタイル
        /// </summary>
        public enum ETreeStyle
        {
            /// <summary>
            /// 従来型表示形式
            /// </summary>
            EClassicMode = 0,
            /// <summary>
            /// フラット表示形式
            /// </summary>
            EFlatMode = 1,
            /// <summary>
            /// トポロジ表示形式
            /// </summary>
            ETopoMode = 2,
        }
        #endregion

        public TreeStyleViewModel(int textIndex, ETreeStyle treeStyle)
        {
            this.TextIndex = textIndex;
            this.TreeStyle = treeStyle;
        }

        #region プロパティ
        private int TextIndex { get; set; }
        public ETreeStyle TreeStyle { get; private set; }
        #endregion

        #region ViewModelBase

        public override string DisplayName
        {
            get
            {
                // The name is looked up on every read rather than stored, so it follows whatever
                // text LangMan holds for TextIndex at that moment.
                return LangMan[TextIndex].Text;
            }
        }
        #endregion

    }
}

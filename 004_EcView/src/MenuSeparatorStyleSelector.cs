/*
 * Gives menu items whose view model is marked as a separator a shared separator style, and gives
 * every other item no style. The style is looked up from the first container and reused after
 * that.
 */
using System.Windows;
using System.Windows.Controls;
using EcResources.Logger;
using EcViewModel;

namespace EcView
{
    public class MenuSeparatorStyleSelector : StyleSelector
    {
        /// <summary>
        /// Shared by all instances and stays null until a lookup succeeds, so a failed lookup is
        /// tried again on the next call.
        /// </summary>
        private static Style _cachedStyle;

        /// <summary>
        /// 区切り線用のスタイル情報を取得する
        /// </summary>
        /// <param name="container">対象のコンテナ</param>
        /// <returns></returns>
        private Style GetSeparatorStyle(DependencyObject container)
        {
            if (_cachedStyle != null)
                return _cachedStyle;

            if (InternalError.AssertArgument(null != container, "GetSeparatorStyle: container is null!"))
                return null;

            // The lookup starts at this container and walks up its resource scopes, so the key
            // must be reachable from the first container that is asked.
            var styleObj = ((FrameworkElement)container).TryFindResource("menuSeparatorStyle");
            if (styleObj == null)
                return null;

            _cachedStyle = (Style)styleObj;
            return _cachedStyle;
        }

        /// <summary>
        /// 使用するスタイル情報を選別する。
        /// </summary>
        /// <param name="item">コレクション内の子か。</param>
        /// <param name="container">親。</param>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var data = item as MenuItemViewModel;
            return (data != null && data.IsSeparator) ? GetSeparatorStyle(container) : null;
        }
    }
}

/*
 * Holds one diagnosis history row as display text for binding; SubIndex keeps the raw message
 * number that sorting uses, while MsgId is its padded text.
 */
using System.Windows.Media.Imaging;

namespace EcViewModel.ItemVM
{
    public class DiagSlaveHistoryViewModelItem
    {
        public BitmapImage Icon { get; set; }
        public uint SubIndex { get; set; }
        public string MsgId { get; set; }
        public string DiagCode { get; set; }
        public string Acknowledged { get; set; }
        public string Type { get; set; }
        public string Time { get; set; }
        public string Message { get; set; }
    }
}

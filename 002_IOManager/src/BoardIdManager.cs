/*
 * Holds one process-wide registry of board ids and IP addresses keyed by integer index, reached
 * through the static Instance. Callers load the maps with the Set methods, which copy the
 * dictionaries they are given, and read them back as fresh copies, so edits made outside never
 * reach the stored state. The BoardIds list is the exception: it is kept by reference.
 * GetIndicesByBoardId and GetIPByIndex answer lookups against the stored maps.
 */
using System.Collections.Generic;
using System.Linq;

namespace IOManager
{
    public class BoardIdManager
    {
        public List<ushort> BoardIds { get; private set; } = new List<ushort>();
        private static readonly BoardIdManager _instance = new BoardIdManager();

        private Dictionary<int, ushort> _boardIds;
        private Dictionary<int,string> _ipAddressesWithIndices;

        private BoardIdManager()
        {
            _boardIds = new Dictionary<int, ushort>();
            _ipAddressesWithIndices = new Dictionary<int, string>();
        }

        public static BoardIdManager Instance
        {
            get
            {
                return _instance;
            }
        }
        public void SetBoardIds(List<ushort> boardIds)
        {
            BoardIds = boardIds;
        }

        public void SetBoardIdsWithIndices(Dictionary<int, ushort> boardIds)
        {
            // Copies the entries, so later changes to the caller's dictionary are not seen here.
            _boardIds = new Dictionary<int, ushort>(boardIds);
        }

        public Dictionary<int, ushort> GetBoardIds()
        {
            return new Dictionary<int, ushort>(_boardIds);
        }
        public void SetIPAddressesWithIndices(Dictionary<int, string> ipAddressesWithIndices)
        {
            _ipAddressesWithIndices = new Dictionary<int, string>(ipAddressesWithIndices);
        }

        public Dictionary<int, string> GetIPAddressesWithIndices()
        {
            return new Dictionary<int, string>(_ipAddressesWithIndices);
        }
        /// <summary>
        /// Collects every index whose stored id equals boardId, then shifts indices 0 through 3 up
        /// by one and leaves others as they are, so matches at keys 0 and 2 come back as [1, 3]. An
        /// id with no match yields an empty list unless it is 7202.
        /// </summary>
        public List<int> GetIndicesByBoardId(ushort boardId)
        {
            var indices = _boardIds
               .Where(x => x.Value == boardId)
               .Select(x => x.Key)
               .ToList();

            // Manual remapping: old -> new
            var remapIndices = new Dictionary<int, int>
        {
            { 0, 1 },
            { 1, 2 },
            { 2, 3 },
            { 3, 4 }
        };

            // Apply remapping conservatively
            var remappedIndices = indices
                .Select(oldIndex => remapIndices.TryGetValue(oldIndex, out int newIndex) ? newIndex : oldIndex)
                .ToList();

            // Index 5 is appended at most once, after remapping, so it is never shifted itself.
            if (boardId == 7202 && !remappedIndices.Contains(5))
            {
                remappedIndices.Add(5); // Special case for SIA_BOARD_ID
            }

            return remappedIndices;
        }

        public string GetIPByIndex(int index)
        {
            // Returns null rather than throwing for an index with no stored address.
            return _ipAddressesWithIndices.ContainsKey(index) ? _ipAddressesWithIndices[index] : null;
        }

        

        public static Dictionary<ushort, string> BoardIdToPortMap { get; } = new Dictionary<ushort, string>();
    }
}

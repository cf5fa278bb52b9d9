using System;
using System.Threading;
using System.Threading.Tasks;
using DralaRia.Persistence.Model;
using Newtonsoft.Json;

namespace DralaRia.Persistence.Storage
{
    /// <summary>Keeps the list of characters in a slot of its own, beside their saves.</summary>
    public sealed class RosterStore
    {
        public const string Slot = "roster";

        private readonly ISaveStorage _storage;

        public RosterStore(ISaveStorage storage) => _storage = storage;

        /// <summary>An empty roster when none was written yet; one that cannot be read throws.</summary>
        public async Task<ProfileRoster> LoadAsync(CancellationToken ct = default)
        {
            var text = await _storage.ReadAsync(Slot, ct).ConfigureAwait(false);
            if (text == null) return new ProfileRoster();
            return JsonConvert.DeserializeObject<ProfileRoster>(text, SaveSerializer.Settings)
                ?? throw new FormatException("The list of characters is empty.");
        }

        public Task SaveAsync(ProfileRoster roster, CancellationToken ct = default) =>
            _storage.WriteAsync(Slot, JsonConvert.SerializeObject(roster, SaveSerializer.Settings), ct);
    }
}

// Stand-in for Unity Services (Core, Authentication, Relay). Sign-in always succeeds and is not
// rebuilt. The relay server is a folder on this machine (RELAY_DIR, by default one under the
// system's temp folder): a join code is a file that names the allocation, and each client that
// joins takes a slot file in it, which the host's UnityTransport finds. Every call completes on a
// later frame. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static async Task InitializeAsync() => await Task.Yield();
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public event Action SignedIn;

        public async Task SignInAnonymouslyAsync() {
            await Task.Yield();
            SignedIn?.Invoke();
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class RelayServer
    {
        public string IpV4 = "127.0.0.1";
        public int Port = 7777;
    }

    public class Allocation
    {
        public Guid AllocationId;
        public byte[] AllocationIdBytes => AllocationId.ToByteArray();
        public byte[] Key = RandomNumberGenerator.GetBytes(64);
        public byte[] ConnectionData;
        public RelayServer RelayServer = new RelayServer();

        internal Allocation(Guid id, uint slot) {
            AllocationId = id;
            ConnectionData = BitConverter.GetBytes(slot);
        }
    }

    public class JoinAllocation : Allocation
    {
        public byte[] HostConnectionData = BitConverter.GetBytes(0u);
        internal JoinAllocation(Guid id, uint slot) : base(id, slot) { }
    }
}

namespace Unity.Services.Relay
{
    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();
        static readonly string Folder = Environment.GetEnvironmentVariable("RELAY_DIR") ?? Path.Combine(Path.GetTempPath(), "relay");
        readonly Dictionary<Guid, int> maxConnections = new Dictionary<Guid, int>();

        internal static string SlotFile(Guid allocation, ulong slot) => Path.Combine(Folder, $"{allocation}.{slot}");

        public async Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null) {
            await Task.Yield();
            var allocation = new Allocation(Guid.NewGuid(), 0);
            this.maxConnections[allocation.AllocationId] = maxConnections;
            return allocation;
        }

        public async Task<string> GetJoinCodeAsync(Guid allocationId) {
            await Task.Yield();
            Directory.CreateDirectory(Folder);
            string code = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[RandomNumberGenerator.GetInt32(36)]).ToArray());
            File.WriteAllText(Path.Combine(Folder, code), $"{allocationId} {maxConnections[allocationId]}");
            return code;
        }

        // Takes the first free slot of the allocation that the code names.
        public async Task<JoinAllocation> JoinAllocationAsync(string joinCode) {
            await Task.Yield();
            string file = Path.Combine(Folder, joinCode);
            if (joinCode.Length == 0 || !File.Exists(file)) throw new ArgumentException($"Relay: join code '{joinCode}' not found");
            string[] entry = File.ReadAllText(file).Split(' ');
            var allocation = Guid.Parse(entry[0]);
            for (uint slot = 1; slot <= uint.Parse(entry[1]); slot++) {
                try { File.Open(SlotFile(allocation, slot), FileMode.CreateNew).Dispose(); }
                catch (IOException) { continue; }
                return new JoinAllocation(allocation, slot);
            }
            throw new InvalidOperationException($"Relay: the allocation of '{joinCode}' is full");
        }
    }
}

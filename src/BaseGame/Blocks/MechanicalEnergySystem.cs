/*
 * Groups blocks that produce, carry or consume mechanical energy into networks, and splits each
 * network's energy among its members on every world tick. Blocks register through the Add methods
 * along with the positions they link to. Two blocks share a network only when each lists the
 * other, which is checked through the shared input and output maps. A transport that touches
 * several networks merges them into the lowest-numbered one, and removing a transport rebuilds its
 * network so that cut-off pieces separate. Initialize hooks up the tick and the world-unload
 * reset, and all state lives in static dictionaries shared by every network.
 */
using VoxelGame.Engine.Blocks;
using VoxelGame.Engine;
using System.Diagnostics.CodeAnalysis;
using OpenTK.Mathematics;
using VoxelGame.Engine.Chunks;

namespace VoxelGame.BaseGame.Blocks;

public static class MechanicalEnergySystem
{
    /// <summary>
    /// Maps the position of a block transferring mechanical energy to the positions of blocks it transfers mechanical energy to.
    /// </summary>
    private static Dictionary<Vector3i, Vector3i[]> _outputPositions = new();
    
    /// <summary>
    /// Maps the position of a block transferring mechanical energy to the positions of blocks it receives mechanical energy from.
    /// </summary>
    private static Dictionary<Vector3i, Vector3i[]> _inputPositions = new();

    /// <summary>
    /// Maps the position of a block transferring mechanical energy to the ID of the energy network it belongs to. 
    /// </summary>
    private static Dictionary<Vector3i, int> _blockToNetworkId = new();

    /// <summary>
    /// Maps energy network IDs to their <see cref="EnergyNetwork"/> instances.
    /// </summary>
    private static Dictionary<int, EnergyNetwork> _energyNetworks = new();

    /// <summary>
    /// Stores values that may be assigned as energy network IDs but that are not used by active networks.
    /// </summary>
    private static Queue<int> _unusedNetworkIds = new();

    /// <summary>
    /// Next never-used network ID. It only advances when _unusedNetworkIds is empty, so IDs 0, 1
    /// and 2 are handed out before any freed ID can come back.
    /// </summary>
    private static int _nextNetworkId = 0;

    #region API

    /// <summary>
    /// Registers a producer with its single output. It joins the network of the block at
    /// outputPosition only if that block already lists this position as an input; otherwise it
    /// starts a new network. Adding the same position twice throws from Dictionary.Add.
    /// </summary>
    public static void AddProducer(Vector3i position, IMechanicalSystem producer, Vector3i outputPosition)
    {
        _outputPositions.Add(position, [outputPosition]);

        EnergyNetwork network;
        if (_inputPositions.ContainsKey(outputPosition) && _inputPositions[outputPosition].Contains(position))
            network = _energyNetworks[_blockToNetworkId[outputPosition]];
        else
        {
            network = GetNewEnergyNetwork();
            _energyNetworks.Add(network.NetworkId, network);
        }

        _blockToNetworkId.Add(position, network.NetworkId);
        network.AddProducer(position, producer);
    }

    /// <summary>
    /// The position must already be registered; otherwise the _blockToNetworkId lookup throws
    /// KeyNotFoundException. The network is freed once its last member leaves.
    /// </summary>
    public static void RemoveProducer(Vector3i position)
    {
        _outputPositions.Remove(position);
        var network = _energyNetworks[_blockToNetworkId[position]];
        network.RemoveProducer(position);
        _blockToNetworkId.Remove(position);
        DestroyNetworkIfEmpty(network);
    }

    /// <summary>
    /// Mirror of AddProducer: the consumer joins the network at inputPosition only when that block
    /// lists this position among its outputs.
    /// </summary>
    public static void AddConsumer(Vector3i position, IMechanicalSystem consumer, Vector3i inputPosition)
    {
        _inputPositions.Add(position, [inputPosition]);

        EnergyNetwork network;
        if (_outputPositions.ContainsKey(inputPosition) && _outputPositions[inputPosition].Contains(position))
            network = _energyNetworks[_blockToNetworkId[inputPosition]];
        else
        {
            network = GetNewEnergyNetwork();
            _energyNetworks.Add(network.NetworkId, network);
        }

        _blockToNetworkId.Add(position, network.NetworkId);
        network.AddConsumer(position, consumer);
    }

    public static void RemoveConsumer(Vector3i position)
    {
        _inputPositions.Remove(position);
        var network = _energyNetworks[_blockToNetworkId[position]];
        network.RemoveConsumer(position);
        _blockToNetworkId.Remove(position);
        DestroyNetworkIfEmpty(network);
    }

    /// <summary>
    /// Registers a transport whose linked positions serve as both inputs and outputs. The maps are
    /// filled first, then each neighbour that links back to this position contributes its network.
    /// The HashSet stops a network reached through several neighbours from being counted twice.
    /// </summary>
    public static void AddTransport(Vector3i position, IMechanicalSystem transport, Vector3i[] inputOutputs)
    {
        _inputPositions.Add(position, inputOutputs);
        _outputPositions.Add(position, inputOutputs);

        HashSet<EnergyNetwork> touchingNetworks = [];
        foreach (var pos in inputOutputs) 
        {
            if (_outputPositions.ContainsKey(pos) && _outputPositions[pos].Contains(position))
                touchingNetworks.Add(_energyNetworks[_blockToNetworkId[pos]]);
            if (_inputPositions.ContainsKey(pos) && _inputPositions[pos].Contains(position))
                touchingNetworks.Add(_energyNetworks[_blockToNetworkId[pos]]);
        }

        // If the transport does not touch any networks, create it, and associate it.
        if (touchingNetworks.Count == 0)
        {
            var network = GetNewEnergyNetwork();
            _energyNetworks.Add(network.NetworkId, network);
            network.AddTransport(position, transport);
            _blockToNetworkId.Add(position, network.NetworkId);
        }
        // If the transport touches a network, just associate it.
        else if (touchingNetworks.Count == 1)
        {
            var network = touchingNetworks.First();
            network.AddTransport(position, transport);
            _blockToNetworkId.Add(position, network.NetworkId);
        }
        // If the transport touches multiple networks, merge them, then associate it. Making it the lowest numbered network is arbitrary.
        else
        {
            // Picks the lowest ID as the target and collects the rest. For networks 4, 2 and 7: 4
            // becomes the target, then 2 displaces it and 4 goes to slot 0, then 7 goes to slot 1.
            // That leaves target 2 with [4, 7]. The array needs exactly Count - 1 slots because
            // every network but the target lands in it.
            EnergyNetwork mergingInto = null;
            EnergyNetwork[] networksToMerge = new EnergyNetwork[touchingNetworks.Count - 1];
            var toMergeSource = touchingNetworks.ToArray();
            var targetArrayIndex = 0;
            for (var i = 0; i < toMergeSource.Length; i++)
            {
                if (mergingInto == null || toMergeSource[i].NetworkId < mergingInto.NetworkId)
                {
                    if (mergingInto != null)
                    {
                        networksToMerge[targetArrayIndex++] = mergingInto;
                    }
                    mergingInto = toMergeSource[i];
                }
                else
                {
                    networksToMerge[targetArrayIndex] = toMergeSource[i];
                    targetArrayIndex++;
                }
            }
            MergeEnergyNetworks(mergingInto, networksToMerge);
            mergingInto.AddTransport(position, transport);
            _blockToNetworkId.Add(position, mergingInto.NetworkId);
        }
    }

    /// <summary>
    /// Removes the transport's links before EnergyNetwork.RemoveTransport rebuilds the network.
    /// That way the re-added blocks no longer see a path through this position and can fall into
    /// separate networks.
    /// </summary>
    public static void RemoveTransport(Vector3i position)
    {
        _inputPositions.Remove(position);
        _outputPositions.Remove(position);
        var network = _energyNetworks[_blockToNetworkId[position]];
        _blockToNetworkId.Remove(position);
        network.RemoveTransport(position);
        DestroyNetworkIfEmpty(network);
    }

    /// <summary>
    /// Runs on world unload through the handler set in Initialize. It discards every network and
    /// restarts ID allocation at 0.
    /// </summary>
    private static void ExitWorld()
    {
        _nextNetworkId = 0;
        _unusedNetworkIds = new();
        _blockToNetworkId = new();
        _inputPositions = new();
        _outputPositions = new();
        _energyNetworks = new();
    }

    #endregion

    #region Logic

    /// <summary>
    /// An emptied network's ID goes to the back of the reuse queue, so freed IDs are handed out
    /// oldest first.
    /// </summary>
    private static void DestroyNetworkIfEmpty(EnergyNetwork network)
    {
        if (network.Producers.Count == 0 && network.Transports.Count == 0 && network.Consumers.Count == 0)
        {
            _unusedNetworkIds.Enqueue(network.NetworkId);
            _energyNetworks.Remove(network.NetworkId);
        }
    }

    /// <summary>
    /// Moves every member of each other network into mergingInto, repoints its position in
    /// _blockToNetworkId, then frees the emptied network's ID. Each member keeps its role because
    /// each dictionary is copied into the matching one.
    /// </summary>
    private static void MergeEnergyNetworks(EnergyNetwork mergingInto, EnergyNetwork[] otherNetworks)
    {
        foreach (var network in otherNetworks)
        {
            foreach (var (position, system) in network.Producers)
            {
                _blockToNetworkId[position] = mergingInto.NetworkId;
                mergingInto.AddProducer(position, system);
            }

            foreach (var (position, system) in network.Consumers)
            {
                _blockToNetworkId[position] = mergingInto.NetworkId;
                mergingInto.AddConsumer(position, system);
            }

            foreach (var (position, system) in network.Transports)
            {
                _blockToNetworkId[position] = mergingInto.NetworkId;
                mergingInto.AddTransport(position, system);
            }

            _unusedNetworkIds.Enqueue(network.NetworkId);
            _energyNetworks.Remove(network.NetworkId);
        }
    }

    /// <summary>
    /// Reuses freed IDs before minting new ones. With 0, 1 and 2 in use and 1 freed, the next
    /// network gets 1 and the one after gets 3. The caller must add the result to _energyNetworks.
    /// </summary>
    private static EnergyNetwork GetNewEnergyNetwork()
    {
        if (_unusedNetworkIds.TryDequeue(out var unusedId))
            return new(unusedId);
        return new(_nextNetworkId++);
    }

    private static void TickMechanicalEnergy(ulong tick)
    {
        foreach (var network in _energyNetworks.Values)
        {
            network.TickNetwork();
        }
    }

    /// <summary>
    /// Call this once. Each call adds another pair of event subscriptions, and each extra tick
    /// subscription steps every network again.
    /// </summary>
    public static void Initialize()
    {
        GlobalEvents.OnWorldUnloading += _ => ExitWorld();
        GlobalEvents.OnWorldTick += TickMechanicalEnergy;
    }

    /// <summary>
    /// One connected group of mechanical blocks, with members keyed by position within each role.
    /// Removing a transport reads and rewrites the outer static maps.
    /// </summary>
    private class EnergyNetwork
    {
        public int NetworkId { get; private set; }
        public Dictionary<Vector3i, IMechanicalSystem> Producers = new();
        public Dictionary<Vector3i, IMechanicalSystem> Consumers = new();
        public Dictionary<Vector3i, IMechanicalSystem> Transports = new();

        public EnergyNetwork(int networkId)
        {
            NetworkId = networkId;
        }

        public void AddProducer(Vector3i position, IMechanicalSystem system) => Producers.Add(position, system);
        public void AddConsumer(Vector3i position, IMechanicalSystem system) => Consumers.Add(position, system);
        public void AddTransport(Vector3i position, IMechanicalSystem system) => Transports.Add(position, system);
        public void RemoveProducer(Vector3i position) => Producers.Remove(position);
        public void RemoveConsumer(Vector3i position) => Consumers.Remove(position);

        /// <summary>
        /// Removes a transport and, when at least two members remain, rebuilds connectivity from
        /// scratch. Each member's links are saved and its entries cleared from the shared maps, and
        /// this network's ID is freed. Every member is then registered again through the outer Add
        /// methods, which regroup them into one or more networks.
        /// </summary>
        public void RemoveTransport(Vector3i position)
        {
            Transports.Remove(position);

            // With zero or one member left there is nothing to split. An empty network is then
            // freed by the caller's DestroyNetworkIfEmpty.
            if (Producers.Count + Transports.Count + Consumers.Count <= 1)
                return;

            var producersEntries = Producers.ToArray();
            List<Vector3i> producersOutputs = [];
            var transportsEntries = Transports.ToArray();
            List<Vector3i[]> transportsOutputs = [];
            var consumersEntries = Consumers.ToArray();
            List<Vector3i> consumersInputs = [];

            for (var i = 0; i < producersEntries.Length; i++)
            {
                // Producers and consumers hold a single link, so only index 0 is saved.
                producersOutputs.Add(_outputPositions[producersEntries[i].Key][0]);
                _outputPositions.Remove(producersEntries[i].Key);
                _blockToNetworkId.Remove(producersEntries[i].Key);
            }

            for (var i = 0; i < transportsEntries.Length; i++)
            {
                transportsOutputs.Add(_outputPositions[transportsEntries[i].Key]);
                _inputPositions.Remove(transportsEntries[i].Key);
                _outputPositions.Remove(transportsEntries[i].Key);
                _blockToNetworkId.Remove(transportsEntries[i].Key);
            }

            for (var i = 0; i < consumersEntries.Length; i++)
            {
                consumersInputs.Add(_inputPositions[consumersEntries[i].Key][0]);
                _inputPositions.Remove(consumersEntries[i].Key);
                _blockToNetworkId.Remove(consumersEntries[i].Key);
            }

            _unusedNetworkIds.Enqueue(NetworkId);
            _energyNetworks.Remove(NetworkId);

            // Producers go back first, each into a new network because none of their neighbours
            // from this network is registered yet. Transports then join or merge those networks,
            // and consumers come last, when the transports' outputs are already registered.
            for (var i = 0; i < producersEntries.Length; i++)
            {
                MechanicalEnergySystem.AddProducer(producersEntries[i].Key, producersEntries[i].Value, producersOutputs[i]);
            }

            for (var i = 0; i < transportsEntries.Length; i++)
            {
                MechanicalEnergySystem.AddTransport(transportsEntries[i].Key, transportsEntries[i].Value, transportsOutputs[i]);
            }

            for (var i = 0; i < consumersEntries.Length; i++)
            {
                MechanicalEnergySystem.AddConsumer(consumersEntries[i].Key, consumersEntries[i].Value, consumersInputs[i]);
            }
        }

        /// <summary>
        /// Sums integer production and consumption, then passes every member the same ratio of
        /// production to consumption. With 30 produced and 20 consumed the ratio is 1.5. With
        /// production but no consumption it is 1, and with no production it stays 0.
        /// </summary>
        public void TickNetwork()
        {
            var totalEnergyProduction = 0;
            foreach (var producer in Producers.Values)
            {
                totalEnergyProduction += producer.GetPowerProduction();
            }

            var totalEnergyConsumption = 0;
            foreach (var consumer in Consumers.Values)
            {
                totalEnergyConsumption += consumer.GetPowerConsumption();
            }

            var desiredToProvidedRatio = 0f;
            if (totalEnergyProduction > 0 && totalEnergyConsumption > 0)
            {
                desiredToProvidedRatio = totalEnergyProduction / (float)totalEnergyConsumption;
            }
            else if (totalEnergyProduction > 0)
            {
                desiredToProvidedRatio = 1f;
            }

            foreach (var (position, producer) in Producers)
            {
                producer.MechanicalPowerTick(desiredToProvidedRatio);
            }

            foreach (var (position, consumer) in Consumers)
            {
                consumer.MechanicalPowerTick(desiredToProvidedRatio);
            }

            foreach (var (position, transport) in Transports)
            {
                transport.MechanicalPowerTick(desiredToProvidedRatio);
            }
        }
    }
    #endregion
}

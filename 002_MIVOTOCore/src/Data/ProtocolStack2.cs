/*
 * Keeps protocol layers in one linked list ordered from top (First) to bottom (Last) and copies
 * that order into each layer's upper and lower references. Every add, swap or remove edits the
 * list and then reruns UpdateLinks, so the layers' neighbour references follow the list. Outgoing
 * packets enter at the first node, and incoming ones are queued on the last node.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace MIVOTO.Core.Data
{
    public class ProtocolStack2 : IProtocolStack, IDisposable
    {
         private IProtocolLayer _highestLayer;
        private IProtocolLayer _lowestLayer;
        private readonly LinkedList<IProtocolLayer> _protocolStack;

        public ProtocolStack2()
        {
            _protocolStack = new LinkedList<IProtocolLayer>();
        }
        public IProtocolLayer LowestLayer { get { return _lowestLayer; } }

        public void AddProtocolLayer(IProtocolLayer layer, ProtocolPosition position, IProtocolLayer existingLayer)
        {
            var node = new LinkedListNode<IProtocolLayer>(layer);
            // Clears the layer's old neighbours, because a layer added to an empty stack gets no
            // UpdateLinks pass.
            layer.SetLowerLayer(null);
            layer.SetUpperLayer(null);
            if (_highestLayer != null)
            {
                switch (position)
                {
                    case ProtocolPosition.TOP:
                        _protocolStack.AddFirst(node);
                        UpdateLinks();
                        break;
                    // ABOVE means nearer the top, so the node goes before the existing one; BELOW
                    // goes after it. If the existing layer is not found, nothing is inserted, but
                    // the links are still refreshed.
                    case ProtocolPosition.ABOVE:
                        if (existingLayer != null)
                        {
                            var item = _protocolStack.Find(existingLayer);
                            if (item != null)
                            {
                                _protocolStack.AddBefore(item, node);
                            }

                            UpdateLinks();
                        }

                        break;
                    case ProtocolPosition.BELOW:
                        if (existingLayer != null)
                        {
                            var item = _protocolStack.Find(existingLayer);
                            if (item != null)
                            {
                                _protocolStack.AddAfter(item, node);
                            }

                            UpdateLinks();
                        }

                        break;
                }

                // Re-reads both ends from the list after any insertion.
                _highestLayer = _protocolStack.First.Value;
                _lowestLayer = _protocolStack.Last.Value;
            }
            else 
            {
                // On an empty stack the position is ignored, and the layer becomes both top and
                // bottom only when no existing layer is given.
                if (existingLayer == null)
                {
                    _protocolStack.AddFirst(node);
                    _highestLayer = layer;
                    _lowestLayer = layer;
                }
            }
        }

        public void SwapProtocolLayer(IProtocolLayer oldLayer, IProtocolLayer newLayer)
        {
            if (_protocolStack.Find(oldLayer) != null)
            {
                // The upper neighbour marks the slot. For example, in stack A, B, C, swapping B
                // for D captures A, removes B and adds D below A, giving A, D, C. With no upper
                // neighbour, D goes to the top.
                var upper = oldLayer.UpperLayer;
                _protocolStack.Remove(oldLayer);
                AddProtocolLayer(newLayer, upper == null ? ProtocolPosition.TOP : ProtocolPosition.BELOW, upper);
                UpdateLinks();
            }
        }

        public void RemoveProtocolLayer(IProtocolLayer layer)
        {
            if (_protocolStack.Find(layer) != null)
            {
                _protocolStack.Remove(layer);
                UpdateLinks();
                _highestLayer = _protocolStack.First?.Value;
                _lowestLayer = _protocolStack.Last?.Value;
            }
        }
        
        private void UpdateLinks()
        {
            // A member's lower neighbour is its next node and its upper neighbour is its previous
            // node; the end members get null.
            foreach (var member in _protocolStack)
            {
                var item =_protocolStack.Find(member);
                if (item != null)
                {
                    member.SetLowerLayer(item.Next?.Value);
                    member.SetUpperLayer(item.Previous?.Value);
                }
            }
        }

        public void HandleTransmit(IProtocolPacket packet)
        {
            // With an empty stack, First is null and this throws.
            _protocolStack.First.Value.Transmit(packet);
        }

        public void HandleReceive(IProtocolPacket packet)
        {
            _protocolStack.Last.Value.ReceiveQueue.Add(packet);
        }

        /// <summary>
        /// Changes made through this live list skip UpdateLinks.
        /// </summary>
        public LinkedList<IProtocolLayer> StackMembers { get { return _protocolStack; } }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
        }
    }
}

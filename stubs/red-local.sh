#!/bin/sh
# Stand-in for the local network between the PC and the DAISY player: a private network
# namespace "mdo" with loopback only and a default route through it, so the UDP broadcast
# of SocketMDO never leaves this machine. The route's source 127.0.0.1 makes the broadcast's
# sender an address that the player can connect to (Mono refuses a connect to 0.0.0.0).
# Makes the namespace when missing, then runs the command given inside it. Needs root and iproute2.
ip netns list | grep -qw mdo || ip netns add mdo
ip -n mdo link set lo up
ip -n mdo route replace default dev lo src 127.0.0.1
exec ip netns exec mdo "$@"

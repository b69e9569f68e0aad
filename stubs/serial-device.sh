#!/bin/sh
# Stand-in for the vehicle at the far end of the Bluetooth serial link: a pseudo-terminal pair whose
# program end is /dev/ttyUSB9. What the program sends comes out on stdout; what is typed goes to it.
exec socat pty,raw,echo=0,link=/dev/ttyUSB9 STDIO

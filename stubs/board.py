#!/usr/bin/env python3
"""Stand-in for the AVR robot controller board, so that FirmwareUpload can be tried and tested
without one. It opens a pseudo-terminal, prints the path of the program's end on its first output
line and answers the protocol of src/AVRDownloadProgram/Protocol.cs on it:

  'H'  -> 'B' in the bootloader, 'R' while the app runs
  'R'  while the app runs: to the bootloader;  'T' in the bootloader: the app runs
  'J'  restart: sends 0xEB and stays in the bootloader when 'B' comes back within 300 ms
  'E' (in the bootloader) or 'D' -> 0xEC, the page count byte, then per page 'W', 128 bytes and
       their sum modulo 256: 0xE8 stored, 0xE9 wrong sum (the page comes again), 0xEA past the
       flash; 'Q' ends the download.

It starts with the app running. With --link PATH (e.g. /dev/ttyUSB9) PATH links to the port while
it runs, so that the program lists it as a plugged-in USB serial board.
"""
import argparse
import atexit
import os
import select
import signal
import sys
import tty

PAGE = 128


class Board:
    def __init__(self, fd, args):
        self.fd = fd
        self.args = args
        self.bootloader = False

    def read(self, timeout=None):
        """One byte, or b'' when none came within timeout seconds."""
        if not select.select([self.fd], [], [], timeout)[0]:
            return b''
        return os.read(self.fd, 1)

    def read_exact(self, count):
        data = b''
        while len(data) < count:
            data += os.read(self.fd, count - len(data))
        return data

    def send(self, data):
        os.write(self.fd, data)

    def state(self, bootloader):
        self.bootloader = bootloader
        print('bootloader' if bootloader else 'app runs', flush=True)

    def run(self):
        command = self.read()
        while True:
            following = b''
            if command == b'H':
                self.send(b'B' if self.bootloader else b'R')
            elif command == b'R' and not self.bootloader:
                self.state(True)
            elif command == b'T' and self.bootloader:
                self.state(False)
            elif command == b'J':
                print('restart', flush=True)
                self.send(b'\xeb')
                following = self.read(0.3)
                self.state(following == b'B')
                if following == b'B':
                    following = b''
            elif command == b'D' or (command == b'E' and self.bootloader):
                self.download('firmware' if command == b'E' else 'user program')
            command = following or self.read()

    def download(self, kind):
        self.send(b'\xec')
        count = self.read()[0]
        image = bytearray()
        copies = 0   # copies of the current page received
        while True:
            command = self.read()
            if command == b'Q':
                break
            if command != b'W':
                continue
            page = bytearray(self.read_exact(PAGE + 1))
            copies += 1
            if copies <= self.args.noise:
                page[0] ^= 0x01
            if len(image) // PAGE >= self.args.flash_pages:
                self.send(b'\xea')
            elif sum(page[:PAGE]) % 256 != page[PAGE]:
                self.send(b'\xe9')
            else:
                image += page[:PAGE]
                copies = 0
                self.send(b'\xe8')
        print('%s: %d of %d pages stored' % (kind, len(image) // PAGE, count), flush=True)
        if self.args.out:
            with open(self.args.out, 'wb') as out:
                out.write(image)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the robot controller board.')
    parser.add_argument('--link', help='also link this path (e.g. /dev/ttyUSB9) to the port')
    parser.add_argument('--out', help='write each downloaded image to this file')
    parser.add_argument('--noise', type=int, default=0,
                        help='the first N copies of every page arrive with one bit flipped')
    parser.add_argument('--flash-pages', type=int, default=256, help='flash size in pages')
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    path = os.ttyname(slave)
    if args.link:
        os.symlink(path, args.link)
        atexit.register(os.remove, args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print(path, flush=True)
    try:
        Board(master, args).run()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()

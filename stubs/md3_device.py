#!/usr/bin/env python3
"""Stand-in for MD3 stepper drivers on an RS-485 bus, which this machine does not have.

It opens a pseudo-terminal, links it as the given port name (COM3) in the working directory, where
mono opens a port name as a path, and answers as one MD3 at each address given, with the Modbus RTU
protocol and register map of ../shared/DESIGN.md. It answers only while the baud rate that the
program set on the port is the device's own. Motion is simulated in time, settings can be saved
to a simulated EEPROM, and firmware can be downloaded. It runs until stopped, then removes its link.

    python3 stubs/md3_device.py COM3 1 2 3 [--baud 9600]
"""
import argparse
import math
import os
import select
import signal
import struct
import sys
import termios
import time
import tty

BAUD_RATES = [4800, 9600, 19200, 38400, 57600, 115200, 230400, 460800]
TERMIOS_SPEEDS = {getattr(termios, 'B%d' % rate): rate for rate in BAUD_RATES}

(COMMAND, STEPS_TO_MOVE, SPEED, ACCELERATION, PHASE_CURRENT, MICRO_STEPPING, HOME_ON_STARTUP,
 HOMING_DIRECTION, PRE_HOME_OFFSET, HOME_OFFSET, HOMING_SPEED_DIVISOR, HOMING_MODE, DEVICE_ADDRESS,
 BAUD_RATE, SERIAL_NUMBER, FIRMWARE_VERSION) = range(16)
MOVEMENT_STATUS, DRIVER_ENABLE, ERROR_STATUS = 0x11, 0x12, 0x13
FIRMWARE_LENGTH, SAVE_PARAMETERS, EEPROM_CONTROL, FIRMWARE_DATA = 0x1D, 0x1E, 0x1F, 0x20
REGISTER_COUNT = 0x21
SETTINGS = list(range(STEPS_TO_MOVE, HOMING_MODE + 1)) + [DRIVER_ENABLE]
FACTORY = {STEPS_TO_MOVE: 1000, SPEED: 10000, ACCELERATION: 50000, PHASE_CURRENT: 10, MICRO_STEPPING: 2,
           HOME_ON_STARTUP: 0, HOMING_DIRECTION: 0, PRE_HOME_OFFSET: 0, HOME_OFFSET: 0,
           HOMING_SPEED_DIVISOR: 0, HOMING_MODE: 0, DRIVER_ENABLE: 1}
WRITABLE = set(SETTINGS + [COMMAND, ERROR_STATUS, FIRMWARE_LENGTH, SAVE_PARAMETERS, EEPROM_CONTROL])
RANGES = {COMMAND: (1, 5), ACCELERATION: (1, 0xFFFFFFFF), PHASE_CURRENT: (5, 30), MICRO_STEPPING: (0, 8),
          HOME_ON_STARTUP: (0, 1), HOMING_DIRECTION: (0, 1), HOMING_SPEED_DIVISOR: (0, 7), HOMING_MODE: (0, 3),
          DRIVER_ENABLE: (0, 1), ERROR_STATUS: (0, 0), SAVE_PARAMETERS: (1, 1), EEPROM_CONTROL: (1, 2)}
ILLEGAL_FUNCTION, ILLEGAL_ADDRESS, ILLEGAL_VALUE = 1, 2, 3
SILENCE = 0.05


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return crc


def signed(value):
    return value - (1 << 32) if value & 0x80000000 else value


def move_time(steps, speed, acceleration):
    """Seconds of a trapezoid of steps at speed, or of a triangle when too short for speed."""
    if steps == 0 or speed == 0:
        return 0.0
    if steps >= speed * speed / acceleration:
        return steps / speed + speed / acceleration
    return 2 * math.sqrt(steps / acceleration)


class Device:
    def __init__(self, address, baud_code):
        self.registers = [0] * REGISTER_COUNT
        self.registers[DEVICE_ADDRESS] = address
        self.registers[BAUD_RATE] = baud_code
        self.registers[SERIAL_NUMBER] = 20000 + address
        self.registers[FIRMWARE_VERSION] = 100
        self.eeprom = dict(FACTORY)
        self.restart()

    def restart(self):
        """Settings come back from the EEPROM; motion and a firmware download end."""
        for register in SETTINGS:
            self.registers[register] = self.eeprom[register]
        self.command, self.motion_end, self.firmware_left = 0, 0.0, None

    def running(self):
        if self.command and time.monotonic() >= self.motion_end:
            self.command = 0
        return self.command != 0

    def read(self, register):
        if register == COMMAND:
            return self.command if self.running() else 0
        if register == MOVEMENT_STATUS:
            return 1 if self.running() else 0
        return self.registers[register] if register < 0x10 or register in (DRIVER_ENABLE, ERROR_STATUS) else 0

    def start(self, command):
        now = time.monotonic()
        speed = abs(signed(self.registers[SPEED]))
        acceleration = self.registers[ACCELERATION]
        if command == 1:
            self.command, self.motion_end = 1, now + move_time(abs(signed(self.registers[STEPS_TO_MOVE])), speed, acceleration)
        elif command == 2:
            self.command, self.motion_end = 2, math.inf
        elif command == 3:
            steps = abs(signed(self.registers[PRE_HOME_OFFSET])) + abs(signed(self.registers[HOME_OFFSET]))
            homing_speed = speed / 2 ** self.registers[HOMING_SPEED_DIVISOR]
            self.command, self.motion_end = 3, now + move_time(steps, homing_speed, acceleration)
        elif command == 4 and self.running():
            self.motion_end = min(self.motion_end, now + speed / acceleration)
        elif command == 5:
            self.command = 0

    def write(self, register, value):
        """Acts on a write; returns an exception code, or 0."""
        if register not in WRITABLE:
            return ILLEGAL_ADDRESS
        low, high = RANGES.get(register, (0, 0xFFFFFFFF))
        if not low <= value <= high:
            return ILLEGAL_VALUE
        if register == COMMAND:
            if value in (1, 2, 3) and not self.registers[DRIVER_ENABLE]:
                return ILLEGAL_VALUE
            self.start(value)
        elif register == SAVE_PARAMETERS:
            self.eeprom = {r: self.registers[r] for r in SETTINGS}
        elif register == EEPROM_CONTROL and value == 1:
            self.firmware_left = 0
        elif register == EEPROM_CONTROL:
            self.eeprom = dict(FACTORY)
            self.registers[BAUD_RATE] = 1
            self.restart()
        elif register == FIRMWARE_LENGTH:
            if self.firmware_left is None or value == 0:
                return ILLEGAL_VALUE
            self.firmware_left = value
        else:
            self.registers[register] = value
        return 0

    def write_firmware(self, data):
        if not self.firmware_left:
            return ILLEGAL_VALUE
        self.firmware_left -= min(len(data), self.firmware_left)
        if self.firmware_left == 0:
            self.restart()
        return 0

    def request(self, function, data):
        """Answers a request's data (address and CRC taken off) with the answer's, from the function on."""
        code = ILLEGAL_FUNCTION
        if function == 0x03 and len(data) == 4:
            start, quantity = struct.unpack('>HH', data)
            first, count = start // 2, quantity // 2
            code = ILLEGAL_VALUE
            if quantity % 2 == 0 and 1 <= count <= 16:
                code = ILLEGAL_ADDRESS
                if start % 2 == 0 and first + count <= REGISTER_COUNT:
                    values = [self.read(r) & 0xFFFFFFFF for r in range(first, first + count)]
                    return bytes([function, count * 4]) + struct.pack('>%dI' % count, *values)
        elif function == 0x10 and len(data) >= 5:
            start, quantity, byte_count = struct.unpack('>HHB', data[:5])
            payload = data[5:]
            code = ILLEGAL_VALUE
            if byte_count == len(payload) == quantity * 2 and start % 2 == 0:
                if start // 2 == FIRMWARE_DATA and 1 <= quantity <= 32:
                    code = self.write_firmware(payload)
                elif quantity == 2:
                    code = self.write(start // 2, struct.unpack('>I', payload)[0])
                if code == 0:
                    return bytes([function]) + data[:4]
        self.registers[ERROR_STATUS] |= 1
        return bytes([function | 0x80, code])


class Bus:
    def __init__(self, port, addresses, baud):
        self.devices = [Device(address, BAUD_RATES.index(baud)) for address in addresses]
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        self.link = os.path.join(os.getcwd(), port)
        if os.path.islink(self.link):
            os.remove(self.link)
        os.symlink(os.ttyname(self.slave), self.link)

    def close(self):
        if os.path.islink(self.link):
            os.remove(self.link)

    def port_baud_rate(self):
        return TERMIOS_SPEEDS.get(termios.tcgetattr(self.master)[5])

    def handle(self, frame):
        if len(frame) < 4 or crc16(frame[:-2]) != frame[-2] | frame[-1] << 8:
            return
        address, baud = frame[0], self.port_baud_rate()
        for device in self.devices:
            if BAUD_RATES[device.registers[BAUD_RATE]] != baud or address not in (0, device.registers[DEVICE_ADDRESS]):
                continue
            answer = bytes([address]) + device.request(frame[1], frame[2:-2])
            if address != 0:
                crc = crc16(answer)
                os.write(self.master, answer + bytes([crc & 0xFF, crc >> 8]))

    def run(self):
        buffer = b''
        while True:
            ready, _, _ = select.select([self.master], [], [], SILENCE)
            if not ready:
                # A partial frame followed by silence is taken as it is.
                if buffer:
                    self.handle(buffer)
                buffer = b''
                continue
            buffer += os.read(self.master, 4096)
            while len(buffer) >= 8:
                length = 8 if buffer[1] == 0x03 else 9 + buffer[6] if buffer[1] == 0x10 and len(buffer) >= 7 else None
                if length is None or len(buffer) < length:
                    break
                self.handle(buffer[:length])
                buffer = buffer[length:]


def main():
    parser = argparse.ArgumentParser(description='MD3 device stand-in on a pseudo-terminal.')
    parser.add_argument('port', help='port name to link in the working directory, such as COM3')
    parser.add_argument('addresses', nargs='+', type=int, help='device addresses, 1 to 247')
    parser.add_argument('--baud', type=int, default=9600, choices=BAUD_RATES, help="the devices' baud rate")
    arguments = parser.parse_args()
    bus = Bus(arguments.port, arguments.addresses, arguments.baud)

    def stop(signum, frame):
        bus.close()
        sys.exit(0)

    for signum in (signal.SIGTERM, signal.SIGINT, signal.SIGHUP):
        signal.signal(signum, stop)
    print('MD3 stand-in on %s: addresses %s at %d baud' % (arguments.port, ' '.join(map(str, arguments.addresses)),
                                                          arguments.baud), flush=True)
    try:
        bus.run()
    finally:
        bus.close()


if __name__ == '__main__':
    main()

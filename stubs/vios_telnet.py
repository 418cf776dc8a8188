# Stand-in for the telnet server of a VIOS system, for trying the telnet runner here.
# Usage: /usr/bin/python3 vios_telnet.py <port> <user> <password>
# Listens on 127.0.0.1 and prints "ready" once it does. After a login it runs each line
# it receives through sh -c and sends back the output as it comes, then a "$ " prompt.
import socketserver, subprocess, sys

IAC, WILL, ECHO, SGA = 255, 251, 1, 3
port, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Session(socketserver.StreamRequestHandler):
    def send(self, text):
        self.wfile.write(text.replace('\r\n', '\n').replace('\n', '\r\n').encode())

    def readline(self):
        line = bytearray()
        while (b := self.rfile.read(1)) != b'\n':
            if not b:
                return None
            if b[0] != IAC:
                line += b
            elif (cmd := self.rfile.read(1)) == bytes([IAC]):
                line += cmd
            elif cmd and cmd[0] >= WILL:
                self.rfile.read(1)
        return line.decode(errors='replace').rstrip('\r')

    def handle(self):
        self.wfile.write(bytes([IAC, WILL, ECHO, IAC, WILL, SGA]))
        self.send('login: ')
        name = self.readline()
        self.send('Password: ')
        if name != user or self.readline() != password:
            self.send('Login incorrect\n')
            return
        self.send('$ ')
        while (command := self.readline()) is not None:
            with subprocess.Popen(['sh', '-c', command], stdout=subprocess.PIPE, stderr=subprocess.STDOUT) as shell:
                while out := shell.stdout.read1():
                    self.send(out.decode(errors='replace'))
            self.send('$ ')


socketserver.ThreadingTCPServer.allow_reuse_address = True
server = socketserver.ThreadingTCPServer(('127.0.0.1', port), Session)
print('ready', flush=True)
server.serve_forever()

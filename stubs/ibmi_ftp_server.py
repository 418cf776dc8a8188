# Stand-in for the FTP server of an IBM i system, for trying the FTP helper here.
# Usage: /usr/bin/python3 ibmi_ftp_server.py <port> <user> <password> <rootfolder> <encryptmode>
# encryptmode: 0 plain, 1 explicit TLS, 2 implicit TLS (a self-signed certificate is made
# in a temporary folder). Listens on 127.0.0.1 and prints "ready" once it does.
import os, subprocess, sys, tempfile
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, TLS_FTPHandler
from pyftpdlib.servers import FTPServer


class ImplicitTLS_FTPHandler(TLS_FTPHandler):
    def handle(self):
        self.secure_connection(self.ssl_context)

    def handle_ssl_established(self):
        TLS_FTPHandler.handle(self)


port, user, password, root, mode = sys.argv[1:6]
handler = [FTPHandler, TLS_FTPHandler, ImplicitTLS_FTPHandler][int(mode)]
handler.authorizer = DummyAuthorizer()
handler.authorizer.add_user(user, password, root, perm='elradfmw')
if mode != '0':
    handler.certfile = os.path.join(tempfile.mkdtemp(), 'cert.pem')
    subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-days', '1',
                    '-subj', '/CN=localhost', '-keyout', handler.certfile, '-out', handler.certfile],
                   check=True, capture_output=True)
server = FTPServer(('127.0.0.1', int(port)), handler)
print('ready', flush=True)
server.serve_forever()

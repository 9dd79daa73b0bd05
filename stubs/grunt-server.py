#!/usr/bin/env python3
"""Stand-in for the tenant server's cgi-bin/grunt.php (see README), over HTTPS on a loopback port.

Usage: grunt-server.py PORT CERT KEY MESSAGES.json
MESSAGES.json maps each tenant to its rows (GruntRow's field names); it is read again on every request.
A POST of tenant, client, serialnumber and os gets the JSON list of that tenant's rows whose "target"
is empty or is the client or the serial number, and whose "OS" is empty or is os.
"""
import http.server
import json
import ssl
import sys
import urllib.parse


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != '/cgi-bin/grunt.php':
            self.send_error(404)
            return
        length = int(self.headers.get('Content-Length') or 0)
        form = {k: v[0] for k, v in urllib.parse.parse_qs(self.rfile.read(length).decode()).items()}
        with open(self.server.messages, encoding='utf-8') as f:
            rows = json.load(f).get(form.get('tenant', ''), [])
        rows = [r for r in rows
                if r.get('target') in (None, '', form.get('client'), form.get('serialnumber'))
                and r.get('OS') in (None, '', form.get('os'))]
        body = json.dumps(rows).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


def main():
    port, cert, key, messages = sys.argv[1:5]
    server = http.server.ThreadingHTTPServer(('127.0.0.1', int(port)), Handler)
    server.messages = messages
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print(f'grunt-server: https://localhost:{port}/cgi-bin/grunt.php serving {messages}', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()

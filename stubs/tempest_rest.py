#!/usr/bin/env python3
"""Stand-in for the station maker's REST service, for trying and testing forecasts without it.

Usage: python3 stubs/tempest_rest.py PORT TOKEN DATAFILE
Serves on 127.0.0.1:PORT (0 picks a free port; the first line printed names it):
  GET /stations?token=TOKEN                        the data file's "stations"
  GET /better_forecast?station_id=N&token=TOKEN    the data file's "forecasts"["N"], 404 when absent
Any other token gets 401; any other path 404.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse

port, token, datafile = int(sys.argv[1]), sys.argv[2], sys.argv[3]
with open(datafile) as f:
    data = json.load(f)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        if query.get("token", [""])[0] != token:
            return self.answer(401, {"status": {"status_code": 401, "status_message": "UNAUTHORIZED"}})
        if url.path == "/stations":
            return self.answer(200, {"stations": data["stations"]})
        if url.path == "/better_forecast":
            forecast = data["forecasts"].get(query.get("station_id", [""])[0])
            if forecast is not None:
                return self.answer(200, forecast)
        self.answer(404, {"status": {"status_code": 404, "status_message": "NOT FOUND"}})

    def answer(self, code, body):
        payload = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)


server = HTTPServer(("127.0.0.1", port), Handler)
print(f"listening on 127.0.0.1:{server.server_address[1]}", flush=True)
server.serve_forever()

#!/bin/sh
sqlite3 app.dll < database.sql
